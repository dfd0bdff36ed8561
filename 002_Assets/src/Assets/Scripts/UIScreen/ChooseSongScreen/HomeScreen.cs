/*
 * Runs the home menu scene. Awake hides most panels and subscribes to sign-in, hardware back, VIP
 * and mode toggle events. Start then either reports an inactive region, runs a one-time server
 * sync, or goes straight to InitializeDone. InitializeDone checks the app version and calls
 * StartMenu, which chains a Facebook session check, the daily check-in and pending achievement
 * restore, then either jumps to song select with the saved mode and difficulty or shows the main
 * menu. Button callbacks set TheGame's mode and difficulty and load scenes after a fade. Static
 * fields keep their values when the screen is rebuilt, so visit counts and one-time prompts carry
 * across returns to home.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

public class HomeScreen : MonoBehaviour
{
    #region components
    public GameObject particleGroup;
    public GameObject mainMenu;
    public GameObject difficultyMenu;
    public GameObject difficultyButtons_Original;
    public GameObject difficultyButtons_ThapsterTV;
    public GameObject sd_tm_Menu;
    public GameObject leftpad;
    public GameObject rightpad;
    public GameObject startButton;
    public UILabel connectStatusLabel;
    public GameObject logo;
    public GameObject backButton;
    public Background background;
    public ParticleSystem particle;
    public UILabel versionLabel;
    public GameObject howToPlay;
    public UILabel homeMessageLabel;

    public FacebookSignIn facebookSignin;

    public UIButton backbutton;

    public UITweener sd_tm_tween;

    public GameObject overlayButtonText;
    public UILabel overlayButtonLabel;

    public GameObject button_standard;
    public GameObject button_thapster;
    public GameObject overlaybutton_thapster;
    public UILabel overlaybutton_thapsterLabel;
    public UILabel button_thapster_label;
    public UILabel button_thapster_labelnew;
    public UITexture button_thapster_texture;

    public GameObject button_challenge;
    public GameObject button_arena;

    public UISprite standardModeIcon;
    public UISprite thapterModeIcon;

    public UILabel levelLabel;

    public GameObject buttonBasic;

    public AudioClip sfx_play;
    public AudioClip sfx_selectMode;
    public AudioClip sfx_selectDifficulty_standard;
    public AudioClip sfx_selectDifficulty_thapster;
    #endregion

    #region member
    /// <summary>
    /// Set when a scene load starts. GoToSongSelect and GoToScreen return early while it is
    /// non-null, so repeated taps cannot start a second load. Nothing in this class clears it; the
    /// scene change replaces this object.
    /// </summary>
    AsyncOperation loadLevel;

    public GameObject failedToLogIn;
    public GameObject homeScreenObj;

    public UITable tableOfModeAndLevel;

    public GameObject selectMode;

    public NGUIToggleGroup ModeToggle;

    GlobalSync globalSync;

    /// <summary>
    /// Static, so it counts every home screen created in this run, not just this instance.
    /// Auto-selection into song select only happens when it equals 1.
    /// </summary>
    static int homeVisitCount = 0;

    bool autoShowHomeWeb = true;

    /// <summary>
    /// Static, so the Facebook suggestion appears at most once per run, even if the player comes
    /// back to home.
    /// </summary>
    static bool askedFacbookSignin = false;

    /// <summary>
    /// Set when an update dialog is shown, so TryAutoSelectModeAndDifficulty does not jump past the
    /// dialog into song select.
    /// </summary>
    bool autoSelectModeDiffDisable = false;

    /// <summary>
    /// Static, so the optional update prompt is offered at most once per run.
    /// </summary>
    static bool newVersionWarned = false;

    /// <summary>
    /// Stops TryQuit from stacking confirm dialogs. It is cleared only by the dialog's cancel
    /// choice.
    /// </summary>
    bool quitting = false;

    #endregion

    #region unity_member


    void Awake()
    {
        homeVisitCount += 1;

        // Added at runtime. Start calls its Sync, and Update polls IsSyncing and DisplayText every
        // frame.
        this.globalSync = this.gameObject.AddComponent<GlobalSync>();

        // These stay hidden until SetInitialUI shows them at the end of the startup chain.
        logo.SetActive(false);
        mainMenu.SetActive(false);
        difficultyMenu.SetActive(false);
        sd_tm_Menu.SetActive(false);

        connectStatusLabel.gameObject.SetActive(false);

        leftpad.SetActive(false);
        rightpad.SetActive(false);

        // OnDestroy unsubscribes under the same condition, so both calls rely on
        // IsSelectModeEnable giving the same answer in Awake and OnDestroy.
        if (GlobalManager.instance.IsSelectModeEnable())
        {
            ModeToggle.toggleChangedNoti += ModeToggle_toggleChangedNoti;
        }

        this.ValidateUI();

        facebookSignin.OnSignedIn += this.OnFacebookConnected;
        facebookSignin.OnWritePermitted += this.OnFacebookDone;
        facebookSignin.OnWriteNotPermitted += this.OnFacebookDone;


        // OnDestroy unregisters this handler, so the back key stops routing here once the scene is
        // gone.
        HardwareBack.Register(HardwareBackHandler);

        VIPManagerInstance.Instance.OnVIPEvent += OnVIPEvent;

    }

    /// <summary>
    /// Only the ids "TV" and "CS" are handled. Any other id leaves both button sets and
    /// TheGame.GameMode unchanged.
    /// </summary>
    void ModeToggle_toggleChangedNoti(object sender, EventArgs e)
    {
        if (ModeToggle.GetSelectingToggleId() == "TV")
        {
            difficultyButtons_ThapsterTV.SetActive(true);
            difficultyButtons_Original.SetActive(false);
            TheGame.GameMode = TheGameMode.YouTube;
        }
        else if (ModeToggle.GetSelectingToggleId() == "CS")
        {
            difficultyButtons_ThapsterTV.SetActive(false);
            difficultyButtons_Original.SetActive(true);
            TheGame.GameMode = TheGameMode.Classic;
        }
    }

    void OnVIPEvent(object sender, VIPEventArgs e)
    {

    }

    /// <summary>
    /// Both Facebook write-permission outcomes lead here, so the menu startup chain reruns whether
    /// permission was granted or refused.
    /// </summary>
    void OnFacebookDone()
    {
        this.ValidateUI();
        this.StartMenu();
    }

    /// <summary>
    /// Both arguments are ignored; any sign-in change just refreshes the labels and the mode lock.
    /// </summary>
    void OnFacebookConnected(bool connected,string fbid)
    {
        this.ValidateUI();
    }

    /// <summary>
    /// Shows the account level only while Facebook is connected. Thapster mode is locked below
    /// level 1, with a greyed label and icon plus an overlay.
    /// </summary>
    void ValidateUI()
    {
        //if user signed in, show account level

        facebookSignin.UpdateUI();

        if (FacebookConnect2.IsConnected)
        {
            levelLabel.gameObject.SetActive(true);
            // The bracketed hex is an NGUI colour tag, so only the level number is tinted.
            levelLabel.text = "Lv.[43C6DB]" + AccountPortal.CurrentAccountLevel;
        }
        else
        {
            levelLabel.gameObject.SetActive(false);           
        }

        if (AccountPortal.CurrentAccountLevel < 1)
        {
            button_thapster_label.color = GetGreyColor(Color.white);
            thapterModeIcon.color = GetGreyColor(Color.white);
            overlaybutton_thapster.SetActive(true);
            // This is string concatenation, so the digit 1 is appended after the localized text.
            overlaybutton_thapsterLabel.text = Locale.Strings.unlockAtLevel + 1;
        }
        else
        {
            button_thapster_label.color = Color.white;
            thapterModeIcon.color = Color.white;
            overlaybutton_thapster.SetActive(false);
        }
    }

    /// <summary>
    /// Scales each channel by 15/64 = 0.234375, so white becomes about (0.23, 0.23, 0.23). The
    /// three-argument Color constructor sets alpha to 1, so the original alpha is dropped.
    /// </summary>
    Color GetGreyColor(Color original)
    {
        float f = (15 / 64f);
        return new Color(original.r * f, original.g * f, original.b * f);
    }

    /// <summary>
    /// If the on-screen back button is visible, its OnClick is sent so the key behaves exactly like
    /// a tap. Otherwise the back key asks to quit.
    /// </summary>
    void HardwareBackHandler()
    {
        if (this.backbutton.gameObject.activeInHierarchy)
            this.backbutton.SendMessage("OnClick");
        else
            this.TryQuit();
    }

    void OnDestroy()
    {
        HardwareBack.Unregister(HardwareBackHandler);

        this.facebookSignin.OnSignedIn -= this.OnFacebookConnected;
        this.facebookSignin.OnWritePermitted -= this.OnFacebookDone;
        this.facebookSignin.OnWriteNotPermitted -= this.OnFacebookDone;

        VIPManagerInstance.Instance.OnVIPEvent -= OnVIPEvent;

        if (GlobalManager.instance.IsSelectModeEnable())
        {
            ModeToggle.toggleChangedNoti -= ModeToggle_toggleChangedNoti;
        }
    }

    /// <summary>
    /// Logs each tag as "key:value".
    /// </summary>
    void TagsReceived(Dictionary<string, object> tags)
    {
        foreach (var item in tags)
        {
            print(item.Key + ":" + item.Value);
        }
    }


    /// <summary>
    /// There are three start paths. An inactive region only offers a restart and never reaches the
    /// menu. The first visit that may contact the server syncs before InitializeDone. Every other
    /// visit runs InitializeDone at once.
    /// </summary>
    void Start()
    {
        this.SetLocaleText();

        ThemeSong.LoadAndPlayThemeSong();

        if (!AppRegionMetaTable.Instance.IsRegionActive(AppRegionMeta.SelectedAppRegionId))
        {
            string v = Locale.Strings.region_not_available;
            // The XXXXX placeholder in the localized text is replaced by the region's name.
            v = v.Replace("XXXXX", AppRegionMetaTable.Instance.GetRegionName(AppRegionMeta.SelectedAppRegionId));

            // The only option deletes the saved region id, so the next launch asks for a region
            // again.
            MsgBox.OneOption(Locale.Strings.ingameRestart, v,
                Locale.Strings.restart_now,
                AppRegionMeta.DeleteSavedSelectedAppRegionId);
        }
        else if (HomeScreenCross.doInitialize && ApplicationHelper.ShouldContactServer)
        {
            // The label is drawn without the update notice here. InitializeDone redraws it with
            // the support check once the sync finishes.
            this.UpdateVersionLabel(false);
            this.connectStatusLabel.gameObject.SetActive(true);

            // Cleared before syncing, so later visits to home take the direct path and skip the
            // sync.
            HomeScreenCross.doInitialize = false;
            this.globalSync.Sync(this.InitializeDone);
        }
        else
        {
            this.UpdateVersionLabel(true);
            this.InitializeDone();
        }
    }

    void SetLocaleText()
    {
    }

    /// <summary>
    /// Builds a default Play Games configuration, then initializes, enables debug logging and
    /// activates the platform, in that order.
    /// </summary>
    void StartGPGS()
    {
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration playGamesClientConfiguration = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(playGamesClientConfiguration);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Returns true when the dialog is shown. PlayCall then stops, so the player has to press Play
    /// again. The flag is set as soon as the dialog appears, whichever answer is chosen.
    /// </summary>
    bool SuggestFacebook()
    {
        bool doRedirect = false;

        if (!askedFacbookSignin && !FacebookConnect2.IsConnected)
        {
            MeldaniaAnalyticsTagManager.TrackEventFacebookSuggestionShow();

            MsgBox.TwoOptions(Locale.Strings.Facebook, Locale.Strings.facebookRecommend, Locale.Strings.ok, Locale.Strings.later,
                              () =>
            {
                MeldaniaAnalyticsTagManager.TrackEventFacebookSuggestionAccept();

                facebookSignin.SignInFacebook();
            },
        () =>
        {
            MeldaniaAnalyticsTagManager.TrackEventFacebookSuggestionCancel();
        },
        false, "ic_facebook");

            askedFacbookSignin = true;
            doRedirect = true;
        }

        return doRedirect;
    }

    /// <summary>
    /// Only on the first home visit, with auto-selection not disabled and a saved preferred
    /// difficulty, does this reset TheGame, apply the preferred mode (YouTube if none is saved) and
    /// fade straight into song select. It returns true so the caller skips the menu. Otherwise it
    /// resets to YouTube mode and returns false.
    /// </summary>
    bool TryAutoSelectModeAndDifficulty()
    {
        if (homeVisitCount == 1 && !autoSelectModeDiffDisable && TheGame.UserPreferredDifficulty != Difficulty.None)
        {
            TheGame.Reset();
            if (homeVisitCount == 1)
            {
                TheGame.GameMode = TheGame.UserPreferredGameMode != TheGameMode.None ? TheGame.UserPreferredGameMode : TheGameMode.YouTube;
            }
            else
            {
                TheGame.GameMode = TheGameMode.YouTube;
            }

            ScreenFader.FadeInNow();
            // The delegate runs after the fade, just before the scene load, so the difficulty is
            // applied after the song select caches are cleared.
            GoToSongSelect(delegate
            {
                TheGame.SetDifficultyAuto(TheGame.UserPreferredDifficulty);
            }, 999, false);

            return true;
        }
        else
        {
            TheGame.Reset();
            TheGame.GameMode = TheGameMode.YouTube;
            return false;
        }
    }

    void StartMenu()
    {
        // courser in another scene, do not let it close this scene when cancel buy later gold dialog
        // so we hack it run by next frame, and take care the possible back of tweener from anther scene.

        // ValidateUI must run even backed from another scene, so use int frame.
        // SetInitialUI must run only if backed from another scene.
        // backed from another scene require run by next frame.
        // so int frame = UnityEngine.Time.frameCount; make it.
        int frame = UnityEngine.Time.frameCount;
        // Set only by the restore step's third callback. Once set, the startup chain ends on the
        // menu instead of auto-jumping.
        bool achiementDialogShown = false;

        CheckFacebookExpire(isSuccess =>
        {
            DailyLogInNewDialog.CheckIn(() =>
            {
                AchievementCompleteDialog.TryRestorePendingAchievements(() =>
                {
                    ValidateUI();
                    bool tutorialShown = InjectTutorial();
                    // Example: if the daily check-in opens a dialog and the player closes it a few
                    // frames later, frameCount has moved on, so the else branch shows the menu
                    // with YouTube mode instead of leaving the scene.
                    if (!achiementDialogShown && !tutorialShown && frame == UnityEngine.Time.frameCount)
                    {
                        bool autoSelected = TryAutoSelectModeAndDifficulty();
                        if (!autoSelected)
                            SetInitialUI();
                    }
                    else
                    {
                        TheGame.Reset();
                        TheGame.GameMode = TheGameMode.YouTube;
                        SetInitialUI();
                    }
                }
                ,
                null
                , () =>
                {
                    achiementDialogShown = true;
                });
            });
        });
    }

    /// <summary>
    /// Reconciles the device's Facebook session with the Facebook id linked to the account. It
    /// signs in to link a missing id, signs out when the ids differ, and signs in when the account
    /// has an id but the device is not connected. It also forces a sign-out after an update when
    /// required. Only the final case answers synchronously with false, which keeps StartMenu's
    /// same-frame check true.
    /// </summary>
    void CheckFacebookExpire(Action<bool> callback)
    {
        if (FacebookConnect2.IsConnected && !AccountPortal.HasFacebookID)
        {
            facebookSignin.SignInFacebook(callback);
        }
        else if (FacebookConnect2.IsConnected && FacebookConnect2.UserID != AccountPortal.CurrentAccountConnectedFacebookID)
        {
            facebookSignin.SignOut(callback);
        }
        else if (AccountPortal.HasFacebookID && !FacebookConnect2.IsConnected)
        {
            facebookSignin.SignInFacebook(callback);
        }
        else if (FacebookConnect2.IsConnected && SoftwareVersion.forceFacebookSignOut && PlayerPrefSettings.GetInt("LatestFacebookLogin_AppBundleVersion", 0) < (int)SoftwareVersion.bundleVersionCode)
        {
            facebookSignin.SignOut(callback);
        }
        else
        {
            callback(false);
        }
    }

    /// <summary>
    /// The basic gameplay tutorial takes priority. The main menu tutorial is tried only if the
    /// first one was not shown.
    /// </summary>
    bool InjectTutorial()
    {
        bool shown = Tutorial.TryInject(TutorialType.BasicGamePlayConfirm, true);
        if (!shown)
        {
            shown = Tutorial.TryInject(TutorialType.MainMenu, true);
        }
        return shown;
    }

    void SetInitialUI()
    {
        connectStatusLabel.gameObject.SetActive(false);

        mainMenu.SetActive(true);
        logo.SetActive(true);
        leftpad.SetActive(true);
        rightpad.SetActive(true);

        // The home message comes from the active region's localized attribute and defaults to
        // empty.
        homeMessageLabel.text = AppRegionMeta.Active.GetAttributePlatformedLocalized("HomeMessage", string.Empty);
    }

    /// <summary>
    /// Example: version "2.0" with bundle code 30 gives "V 2.0 (30)". When supportCheck is true,
    /// the version is supported and it is not the latest, the update notice with the store name is
    /// appended.
    /// </summary>
    void UpdateVersionLabel(bool supportCheck)
    {
        string versionString = "V " + SoftwareVersion.CurrentVersionString;
        versionString += " (" + SoftwareVersion.bundleVersionCode + ")";

        if (supportCheck && SoftwareVersion.IsSupportedVersion && !SoftwareVersion.IsLastestVersion)
        {
            string storeName = String.Empty;
            storeName = "Google Play Store";

            string v = Locale.Strings.applicationHasUpdate;
            v = v.Replace("XXXXX", storeName);

            versionString += "  " + v;
        }

        this.versionLabel.text = versionString;
    }

    /// <summary>
    /// An unsupported version shows a one-button dialog that opens the download page and never
    /// calls StartMenu, so the menu stays hidden. A supported but older version offers an update
    /// once per run, and both choices continue to StartMenu. Otherwise the menu starts directly.
    /// </summary>
    void InitializeDone()
    {
        //if there is a newer version of application, suggest update 

        UpdateVersionLabel(true);

        // Auto-selection is disabled here as well, so the update dialog cannot be skipped by a
        // jump to song select.
        if (!SoftwareVersion.IsSupportedVersion)
        {
            autoShowHomeWeb = false;
            autoSelectModeDiffDisable = true;

            MsgBox.OneOption(Locale.Strings.applicationUpdate, Locale.Strings.applicationUpdateRequire,
                             Locale.Strings.update, () =>
            {
                this.connectStatusLabel.text = Locale.Strings.applicationNotSupport;
                this.connectStatusLabel.gameObject.SetActive(true);
                Application.OpenURL(ClientSettings.AppDownloadPlatformURL);
            });
        }
        else if (!SoftwareVersion.IsLastestVersion && !newVersionWarned)
        {
            autoShowHomeWeb = false;
            autoSelectModeDiffDisable = true;
            newVersionWarned = true;

            MsgBox.TwoOptions(Locale.Strings.applicationUpdate, Locale.Strings.applicationUpdateSuggest,
                              Locale.Strings.update, Locale.Strings.later, () =>
            {
                this.StartMenu();
                Application.OpenURL(ClientSettings.AppDownloadPlatformURL);
            }, this.StartMenu);
        }
        else
        {
            this.StartMenu();
        }
    }

    /// <summary>
    /// The quit choice loads the quit scene through GoToScreen, so it is ignored if another load
    /// has already started.
    /// </summary>
    void TryQuit()
    {
        if (this.quitting)
            return;

        this.quitting = true;
        MsgBox.TwoOptions(Locale.Strings.confirmQuit, Locale.Strings.applicationQuit,
                          Locale.Strings.quit, Locale.Strings.cancel, () =>
        {
            this.GoToScreen(typeof(QuitScene));
        }, () =>
        {
            this.quitting = false;
        }, true, "qa2");
    }

    /// <summary>
    /// Lets Update hide the back button once, on this object's first frame.
    /// </summary>
    bool first = true;

    void Update()
    {
        if (first)
        {
            backButton.SetActive(false);
            first = false;
        }

        // During a sync, the status label mirrors the sync text every frame. Afterwards, pending
        // Facebook requests are offered every frame instead.
        if (this.globalSync.IsSyncing)
            this.connectStatusLabel.text = this.globalSync.DisplayText;
        else
        {
            // handle delayed messages
            FacebookRequest.TryShowRequestDialog();
        }
    }
    #endregion

    #region button_call_backs
    /// <summary>
    /// Swaps the main menu for the difficulty panel and toggles the side pad tweens. It stops early
    /// if the Facebook suggestion took this tap.
    /// </summary>
    public void PlayCall()
    {
        bool redirect = this.SuggestFacebook();
        if (redirect)
            return;

        GlobalManager.PlaySFX(this.sfx_play);
        difficultyMenu.SetActive(true);
        if (GlobalManager.instance.IsSelectModeEnable())
        {
            selectMode.SetActive(true);
            tableOfModeAndLevel.Reposition();
        }
        mainMenu.SetActive(false);
        this.backButton.SetActive(true);
        overlayButtonText.SetActive(false);
        this.ToggleChildrenTweens(leftpad);
        this.ToggleChildrenTweens(rightpad);
        ValidateUI();
        Tutorial.Signal(this.startButton);
    }

    /// <summary>
    /// The main menu is not reactivated here. The menus' tweens are reset, and toggling the pads a
    /// second time plays them back to where they started.
    /// </summary>
    public void BackCall()
    {
        if (GlobalManager.instance.IsSelectModeEnable())
        {
            selectMode.SetActive(false);
        }

        this.ResetChildrenTweens(sd_tm_Menu);
        this.ResetChildrenTweens(difficultyMenu);
        this.ToggleChildrenTweens(leftpad);
        this.ToggleChildrenTweens(rightpad);
    }

    void ResetChildrenTweens(GameObject gameObject)
    {
        // Passing true includes inactive children, so tweens on hidden parts are reset too.
        UITweener[] array = gameObject.GetComponentsInChildren<UITweener>(true);
        foreach (UITweener tw in array)
        {
            tw.enabled = true;
            tw.Reset();
        }
    }

    void ToggleChildrenTweens(GameObject gameObject)
    {
        UITweener[] array = gameObject.GetComponentsInChildren<UITweener>(true);
        foreach (UITweener tw in array)
        {
            // The delay is zeroed only for Toggle, so the reverse plays at once. It is restored
            // afterwards so later plays keep their configured delay.
            float delay = tw.delay;
            tw.delay = 0;
            tw.enabled = true;
            tw.Toggle();
            tw.delay = delay;
        }
    }

    void TrySuggestHowToPlay(System.Action skipped)
    {
        // Calls the continuation at once, so GoToSongSelect goes ahead without any prompt.
        skipped();
    }

    public void ModeSelect_Standard()
    {
        StepToSelectDifficulty(false);
        Tutorial.Signal(this.button_standard);
    }

    /// <summary>
    /// Uses the same level-1 gate as ValidateUI, so a tap on the locked button is ignored.
    /// </summary>
    public void ModeSelect_Thapster()
    {
        if (AccountPortal.CurrentAccountLevel < 1)
        {
            return;
        }
        else
        {
            StepToSelectDifficulty(true);
        }
    }

    void StepToSelectDifficulty(bool isThapsterMode)
    {
        GlobalManager.PlaySFX(this.sfx_selectMode);
        sd_tm_Menu.SetActive(false);
        difficultyMenu.SetActive(true);
        // The mode flag is stored in TheGame before Background.TryUpdate, so the background can
        // react to the chosen mode.
        TheGame.IsThapsterMode = isThapsterMode;
        Background.TryUpdate();
    }

    public void ModeSelect_Challenge()
    {
        ShowOverlayText("Coming Soon", this.button_challenge);
    }

    public void ModeSelect_Arena()
    {
        ShowOverlayText("Coming Soon", this.button_arena);
    }

    void ShowOverlayText(string text, GameObject target)
    {
        this.overlayButtonLabel.text = text;
        // The overlay is moved to the tapped button's world position, and its tweens are restarted
        // so the popup plays again on each tap.
        this.overlayButtonText.transform.position = target.transform.position;
        this.overlayButtonText.SetActive(true);
        this.ResetChildrenTweens(this.overlayButtonText);
    }

    public void Noob()
    {
        // Each difficulty button passes a TheGame setter, which GoToSongSelect runs after the fade
        // and before the load. This one also signals the tutorial.
        GoToSongSelect((TheGame.Set3KeyEasy), 1.5f);
        Tutorial.Signal(this.buttonBasic);
    }

    public void Pro()
    {
        GoToSongSelect((TheGame.Set4KeyMedium), 1.5f);
    }

    public void Musician()
    {
        GoToSongSelect((TheGame.Set5KeyHard), 1.5f);
    }

    public void Diff_4Key_Easy()
    {
        MeldaniaAnalyticsTagManager.TrackEventHomeEasyButton();
        GoToSongSelect((TheGame.Set4KeyEasy), 1.5f);
    }

    public void Diff_4Key_Hard()
    {
        MeldaniaAnalyticsTagManager.TrackEventHomeHardButton();
        GoToSongSelect((TheGame.Set4KeyHard), 1.5f);
    }

    /// <summary>
    /// Disables the back button's collider and every difficulty collider so nothing else can be
    /// tapped during the fade. The sound depends on IsThapsterMode. After the fade, the song select
    /// caches are cleared, setup runs, and the scene named after SongSelectScreen loads.
    /// </summary>
    void GoToSongSelect(System.Action setup, float speed = 1.5f, bool playSfx = true)
    {
        if (this.loadLevel != null)
            return;

        this.TrySuggestHowToPlay(() =>
        {
            this.backbutton.GetComponentInChildren<Collider>().enabled = false;
            if (playSfx)
            {
                if (TheGame.IsThapsterMode)
                {
                    GlobalManager.PlaySFX(this.sfx_selectDifficulty_thapster);
                }
                else
                {
                    GlobalManager.PlaySFX(this.sfx_selectDifficulty_standard);
                }
            }
            Collider[] array = difficultyMenu.GetComponentsInChildren<Collider>();
            for (int i = 0; i < array.Length; i++)
            {
                Collider c = array[i];
                c.enabled = false;
            }
            ScreenFader.FadeIn(speed, delegate
            {
                SongSelectScreen.ClearCacheSongFilter();
                PageNavigator.ClearCurrentPageCache();
                ProductControlLister.ClearCurrentSearchKeyword();
                setup();
                // The scene name comes from the class name, so the scene must be named exactly
                // like the class.
                this.loadLevel = SceneManager.LoadSceneAsync(typeof(SongSelectScreen).Name);
            });
        });
    }

    public void Profile()
    {
        // Runs only when NGUI reports a hovered object, so the screen opens only from a
        // pointer-driven call.
        if (UICamera.hoveredObject != null)
            this.GoToScreen(typeof(ProfileScreen));
    }

    public void Shop()
    {
        ShopDialogNewUI.Show(EasyShopType.IAP, null);
    }

    public void Options()
    {
        this.GoToScreen(typeof(OptionsScreen));
    }

    public void HowToPlay()
    {
        this.GoToScreen(typeof(TutorialScreen));
    }

    public void Credits()
    {
        this.GoToScreen(typeof(CreditsScreen));
    }
	
    /// <summary>
    /// Fades over 2 and then loads the scene named after the given type. The loadLevel guard makes
    /// later calls do nothing once a load has begun.
    /// </summary>
    void GoToScreen(Type screen)
    {
        if (this.loadLevel != null)
            return;

        ScreenFader.FadeIn(2f, () =>
        {
            this.loadLevel = SceneManager.LoadSceneAsync(screen.Name);
        });
    }
    #endregion

    static bool sAutoAuthenticate = true;

    #region howToPlay

    static bool howToPlaySuggestedThisSession = false;

    #endregion
}

public static class HomeScreenCross
{
    public static bool justLaunched;

    /// <summary>
    /// Starts true. HomeScreen.Start clears it when it runs the server sync, so the sync happens on
    /// the first qualifying visit only.
    /// </summary>
    public static bool doInitialize = true;
}
