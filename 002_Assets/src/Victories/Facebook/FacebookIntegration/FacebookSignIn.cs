/*
 * Signs the player in and out through FacebookConnect2 and AccountSync, and shows or hides the
 * sign-in and sign-out objects to match the connection state. A processing flag stops operations
 * from overlapping. While an operation runs, every scene collider is switched off and recorded,
 * then switched back on from that record. A successful provider login is chained into an account
 * login. After that, demographic fields are stored, cached profile pictures are cleared, every
 * FacebookSignIn instance refreshes its UI, and the sign-in events fire. Status text goes through
 * optional show and hide delegates supplied by SetStatusSetter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The FacebookSignIn component enables 2014SAL Sign-In feature that is based on Facebook.
/// 
/// The class also involve disabling and temporary prevent user extedned actions while opertaion is in progress.
/// </summary>
public class FacebookSignIn : MonoBehaviour
{
    /// <summary>
    /// These flags only decide whether an object may appear in the state where UpdateUI would show
    /// it. In the other state the object is always hidden.
    /// </summary>
    public bool signInEnabled = true;
    public bool signOutEnabled = true;
    public bool socialSuggestEnabled = true;
    public bool askBeforeSocialSuggest = true;
    public GameObject signInFacebook;
    public GameObject signOut;
    public GameObject socialSuggest;

    public ProfilePicture profilePicture;
    public DisplayName displayName;

    public UILabel FacebookSingInText;
    public UILabel FacebookSingOutText;
    public UILabel FacebookEnableSocialText;
    public UILabel FacebookFriendLeaderboardText;

    /// <summary>
    /// Supplied by SetStatusSetter. Either may stay null, in which case ShowStatus or HideStatus
    /// does nothing.
    /// </summary>
    private System.Action<string> show;
    private System.Action hide;
    /// <summary>
    /// Each counter is incremented once for every error reported by the account login or logout
    /// callback.
    /// </summary>
    private int facebookSignInErrorCount;
    private int signOutErrorCount;
    /// <summary>
    /// Filled by DisableAllColliders and emptied by RevertCollidersDisablility. Only colliders in
    /// this list that can still be found are switched back on.
    /// </summary>
    private bool collidersDisabled = false;
    private List<Collider> disabledColliders = new List<Collider>();

    /// <summary>
    /// Set at the start of SignInFacebook or SignOut and cleared inside its final callback. While
    /// it is true, new calls return at once.
    /// </summary>
    public bool processing { get; private set; }

    /// <summary>
    /// Receives whether the account login succeeded and the provider user id from the login result.
    /// </summary>
    public event Action<bool, string> OnSignedIn;
    public event Action OnWritePermitted;
    public event Action OnWriteNotPermitted;
    public event Action<bool> OnSignedOut;

    private void Start()
    {
        // Labels are refreshed before the localized texts are set, so both happen in the first
        // frame.
        UpdateUI();

        SetLocaleText();
    }

    /// <summary>
    /// Sets the localized texts of the assigned labels.
    /// </summary>
    private void SetLocaleText()
    {
        if (FacebookSingInText != null)
        {
            FacebookSingInText.text = Locale.Strings.FacebookSignIn;
        }

        if (FacebookSingOutText != null)
        {
            FacebookSingOutText.text = Locale.Strings.FacebookSignOut;
        }

        if (FacebookEnableSocialText != null)
        {
            FacebookEnableSocialText.text = Locale.Strings.FacebookEnableSocial;
        }

        if(FacebookFriendLeaderboardText != null)
        {
            FacebookFriendLeaderboardText.text = Locale.Strings.FacebookLeaderboardFriends;
        }
    }

    /// <summary>
    /// Both delegates are replaced together. Passing null for either one turns that half of the
    /// status display off.
    /// </summary>
    public void SetStatusSetter(System.Action<string> show, System.Action hide)
    {
        this.show = show;
        this.hide = hide;
    }

    private void ShowStatus(string text)
    {
        if (show != null)
        {
            show(text);
        }
    }

    private void HideStatus()
    {
        if (hide != null)
        {
            hide();
        }
    }

    /// <summary>
    /// FindObjectsOfType returns components on active objects in loaded scenes, so an inactive
    /// instance keeps its old UI until its own UpdateUI runs.
    /// </summary>
    public static void TryUpdateAllInstancesUI()
    {
        FacebookSignIn[] instances = FindObjectsOfType<FacebookSignIn>();

        if (instances != null && instances.Length > 0)
        {
            foreach (FacebookSignIn instance in instances)
            {
                instance.UpdateUI();
            }
        }
    }

    public void UpdateUI()
    {
        // When disconnected, only the sign-in object may be visible. When connected, only the
        // sign-out object may be. The social suggest object is hidden in both cases.
        if (FacebookConnect2.IsConnected == false)
        {
            if (signInFacebook != null)
            {
                signInFacebook.SetActive(signInEnabled);
            }

            if (signOut != null)
            {
                signOut.SetActive(false);
            }

            if (socialSuggest != null)
            {
                socialSuggest.SetActive(false);
            }
        }
        else
        {
            if (signInFacebook != null)
            {
                signInFacebook.SetActive(false);
            }

            if (signOut != null)
            {
                signOut.SetActive(signOutEnabled);
            }

            if (socialSuggest != null)
            {
                socialSuggest.SetActive(false);
            }
        }

        // Picture and name are refreshed whatever the connection state, so they pick up the
        // account change too.
        if (profilePicture != null)
        {
            profilePicture.UpdateUI();
        }

        if (displayName != null)
        {
            displayName.UpdateUI();
        }
    }

    /// <summary>
    /// Builds the error title as "[code] title" and picks a dialog by whether a retry action was
    /// supplied. For example, client error 403 gives "[403] " plus the client error title, with
    /// XXXXX in the message replaced by 403.
    /// </summary>
    private void SignInFacebookError(int errorcode, string errormessage, bool isclient, System.Action onOk, System.Action onRetry)
    {
        string title = string.Empty;
        string msg = string.Empty;
        
        // connection failed
        if(errorcode == 0) { 
            errorcode = 501;
            title = Locale.Strings.connectionFailed;
            msg = Locale.Strings.connectionFailed_msg;
        } 
        else {
            title = isclient ? Locale.Strings.clientError : Locale.Strings.serverError;
            msg = Locale.Strings.serverError_FacebookSignIn;
            msg = msg.Replace("XXXXX", errorcode.ToString());
        }

        // The support message is appended to every variant.
        msg += "\n" + ClientSettings.SupportMessage;
        
        // With a retry action, SignOut is handed over as the second action. Without one, only onOk
        // is attached.
        if (onRetry != null)
        {
            MsgBox.RetryCancel(
                "["+errorcode+"] "+title, msg, onRetry, SignOut, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
        }
        else
        {
            MsgBox.OK(
                "["+errorcode+"] "+title, msg, onOk, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
        }
    }

    /// <summary>
    /// When SignInButtonPressed is called, SignInFacebook will do:
    /// 1) doing Facebook auth.
    /// 2) create account, server response will contain new access and secret keys
    /// AccountSyncResponse > AccountCache > AccountAssets > AccountMetaData > AccountScoreDictionary etc.
    /// </summary>
    public void SignInFacebook()
    {
        SignInFacebook(null);
    }

    /// <summary>
    /// Calls FacebookConnect2.LogIn() then AccountSync.FacebookLogin(id);
    /// Calls LogIn
    /// </summary>
    /// <param name="callback">Called after the sign in has finished.</param>
    public void SignInFacebook(System.Action<bool> callback)
    {
        // Re-entry guard: a press during an ongoing sign-in or sign-out is ignored, and the
        // callback is not invoked.
        if (processing)
        {
            return;
        }

        processing = true;

        ShowStatus("Signing in...");

        // Colliders go off before the asynchronous login starts, so no scene input is accepted
        // while it waits.
        DisableAllColliders();

        MeldaniaAnalyticsTagManager.TrackEventFacebookSignIn();

        FacebookConnect2.LogIn((r) =>
        {
            ActivityView.Hide();

            if (r.success)
            {
                MeldaniaAnalyticsTagManager.TrackEventFacebookSignInSucess();

                ActivityView.Show("Signing in...");

                // The provider id and the whole provider result are passed on to the account
                // login.
                AccountSync.FacebookLogin(r.id, r, (AccountSyncResponse r2) =>
                {
                    HideStatus();

                    Meldania.PushNotification.OneSignalService.ReSyncAccount();

                    // The flag is cleared before OnSignedIn fires, so a handler can start another
                    // sign-in or sign-out.
                    processing = false;

                    ActivityView.Hide();

                    if (OnSignedIn != null)
                    {
                        OnSignedIn(r2.ok, r.id);
                    }

                    // Only non-empty values overwrite the stored ones, so earlier values survive
                    // when the provider omits a field.
                    if (!string.IsNullOrEmpty(r.gender)) { AccountPortal.CurrentAccountFacebookGender = r.gender; }
                    if (!string.IsNullOrEmpty(r.birthday)) { AccountPortal.CurrentAccountFacebookBirthday = r.birthday; }
                    if (!string.IsNullOrEmpty(r.agerange_min)) { AccountPortal.CurrentAccountFacebookMinAge = r.agerange_min; }
                    if (!string.IsNullOrEmpty(r.agerange_max)) { AccountPortal.CurrentAccountFacebookMaxAge = r.agerange_max; }

                    string currentFBGender = string.IsNullOrEmpty(AccountPortal.CurrentAccountFacebookGender) ? string.Empty : AccountPortal.CurrentAccountFacebookGender;
                    ZendaToGender gender = ZendaToGender.Unknown;
                    // Only the exact lowercase strings "male" and "female" map to a gender.
                    // Anything else, including empty, stays Unknown.
                    switch (currentFBGender)
                    {
                        case "male":
                            gender = ZendaToGender.Male;
                            break;
                        case "female":
                            gender = ZendaToGender.Female;
                            break;
                    }
                    // Missing ages become "0". A stored age must be integer text, since int.Parse
                    // throws otherwise.
                    string minAge = string.IsNullOrEmpty(AccountPortal.CurrentAccountFacebookMinAge) ? "0" : AccountPortal.CurrentAccountFacebookMinAge;
                    string maxAge = string.IsNullOrEmpty(AccountPortal.CurrentAccountFacebookMaxAge) ? "0" : AccountPortal.CurrentAccountFacebookMaxAge;

                    ZendaToEngine.SetDemography(gender);
                    ZendaToEngine.SetDemography(int.Parse(minAge), int.Parse(maxAge));

                    AccountPortal.UpdateMeldaniaAnalyticsUserInfo();
					
					// Delete all cached profile pictures.
					Download.DeleteFacebookProfilePictureCache();
					
					// Update vip sprite visibilities
					VipSprite.UpdateAll();
                    
					// Update bundled buttons that need to know when sign in is done.
					TryUpdateAllInstancesUI();

                    // On success the bundle version is saved to prefs, and OnWritePermitted fires
                    // a quarter second later.
                    if (r2.ok)
                    {
                        PlayerPrefSettings.SetInt("LatestFacebookLogin_AppBundleVersion", (int)SoftwareVersion.bundleVersionCode, true);

                        StartCoroutine(PostSignIn_WriteRequest());
                    }

                    // This check is separate from the ok check, so a response with neither flag
                    // set shows no dialog.
                    if (r2.error)
                    {
                        facebookSignInErrorCount++;

                        // The method groups resolve to the parameterless overloads, so a retry
                        // runs without the original callback, and the other button signs out.
                        SignInFacebookError(r2.errorcode, r2.errorMessage, r2.isclienterror, SignOut, SignInFacebook);
                    }

                    // Colliders are restored right after the error dialog is requested, without
                    // waiting for it to close.
                    RevertCollidersDisablility();

                    // The Friends leaderboard is preferred after any completed account login,
                    // successful or not.
                    LeaderboardControl.PreferredLeaderboard = LeaderboardControl.LeaderboardType.Friends;

                    if (callback != null)
                    {
                        callback(r2.ok);
                    }
                });
            }
            else
            {
                MeldaniaAnalyticsTagManager.TrackEventFacebookSignInFail();

                HideStatus();

                ActivityView.Hide();

                processing = false;

                if (!r.isTimeOut || !r.isInterrupt)
                {
                    string msg = r.errorMessage;

                    // The callback is deferred until this box's OK action runs.
                    MsgBox.OK(Locale.Strings.noFacebookPermission, msg, () =>
                    {
                        if (callback != null) { callback(r.success); }

                    }, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
                }
                else if (callback != null)
                {
                    callback(r.success);
                }

                // Colliders come back on in every provider failure branch.
                RevertCollidersDisablility();
            }
        });
    }

    /// <summary>
    /// Delays OnWritePermitted by 0.25 seconds of scaled time. Like any coroutine, it stops if this
    /// object is deactivated or destroyed first.
    /// </summary>
    private IEnumerator PostSignIn_WriteRequest()
    {
        yield return new WaitForSeconds(0.25f);

        if (OnWritePermitted != null) { OnWritePermitted(); }
    }

    /// <summary>
    /// When OKSignOutButtonPressed is called, SignOut will do:
    /// 1) Facebook sign out.
    /// 2) restore all player data into nil state, also clear out old access and server keys.
    /// </summary>
    public void SignOut()
    {
        SignOut(null);
    }

    /// <summary>
    /// Calls FacebookConnect2.LogOut(); then AccountSync.Logout() locally.
    /// Called for further sign in or game restart. And uses callback.
    /// </summary>
    /// <param name="onDone">Callback.</param>
    public void SignOut(System.Action<bool> onDone)
    {
        // Same re-entry guard as sign-in. A blocked call never invokes onDone.
        if (processing)
        {
            return;
        }

        processing = true;

        ShowStatus("Signing out...");

        ActivityView.Show(string.Empty);

        // The provider logout is called before the collider disable and the account logout.
        FacebookConnect2.LogOut();

        DisableAllColliders();

        // The active scene index is recorded so the callback can tell whether the scene changed
        // while logging out.
        int callingscene = SceneManager.GetActiveScene().buildIndex;

        AccountSync.Logout((r) =>
        {
            Meldania.PushNotification.OneSignalService.ReSyncAccount();

            processing = false;

            ActivityView.Hide();

            HideStatus();

            if (OnSignedOut != null)
            {
                OnSignedOut(r.ok);
            }

            // Clear all cached profile pictures.
            Download.DeleteFacebookProfilePictureCache();

            // Update vip sprite visibilities
            VipSprite.UpdateAll();

            // Update bundled buttons that need to know when sign out is done.
            TryUpdateAllInstancesUI();

            if (r.error)
            {
                signOutErrorCount++;
            }

            // update the ui status on the same activity only //
            if (callingscene == SceneManager.GetActiveScene().buildIndex)
            {
                RevertCollidersDisablility();
            }

            // Demography is reset to unknown gender and ages 0 and 0 after every logout, whatever
            // its result.
            ZendaToEngine.SetDemography(ZendaToGender.Unknown);
            ZendaToEngine.SetDemography(0, 0);

            if (onDone != null)
            {
                onDone(r.ok);
            }
        });

        // These run immediately after Logout is called, which can be before its callback has
        // fired.
        MeldaniaAnalyticsTagManager.TrackEventFacebookSignOut();

        AccountPortal.UpdateMeldaniaAnalyticsUserInfo();
    }

    /// <summary>
    /// Fires OnWritePermitted at once, without the post-sign-in delay.
    /// </summary>
    public void EnableSocialFeatures()
    {
        if (OnWritePermitted != null) { OnWritePermitted(); }
    }

    /// <summary>
    /// Every collider found is recorded whatever its current enabled state, so the revert enables
    /// it. The list is appended to rather than cleared.
    /// </summary>
    protected void DisableAllColliders()
    {
        Collider[] allColliders = GameObject.FindObjectsOfType<Collider>();
        
        foreach (Collider collider in allColliders)
        {
            disabledColliders.Add(collider);
            collider.enabled = false;
        }
        
        collidersDisabled = true;
    }

    /// <summary>
    /// Searches the scene again and enables only recorded colliders that still exist. It then
    /// empties the list and enables every collider under this object, recorded or not.
    /// </summary>
    protected void RevertCollidersDisablility()
    {
        Collider[] allColliders = GameObject.FindObjectsOfType<Collider>();
        
        foreach (Collider collider in allColliders)
        {
            if (disabledColliders.Contains(collider))
            {
                collider.enabled = true;
            }
        }

        disabledColliders.Clear();
        collidersDisabled = false;

        Collider[] obCols = this.GetComponentsInChildren<Collider>();

        foreach (Collider col in obCols)
        {
            col.enabled = true;
        }
    }
}
