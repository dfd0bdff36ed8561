using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[Preserve]
public class HomeScreenNew : MonoBehaviour
{
    public Button startButton;

    public Button facebookLoginButton;
    public Text versionLabel;
    public Text connectStatusLabel;
    public AudioClip sfx_startSound;

    AsyncOperation loadLevel = null;

    public FacebookSignIn facebookSignin;

    bool first = true;
    static int homeVisitCount = 0;

    bool autoSelectModeDiffDisable = false;
    bool quitting = false;

    static bool askedFacbookSignin = false;

    private void Awake()
    {
        homeVisitCount++;

        ValidateUI();

        facebookSignin.OnSignedIn += OnFacebookConnected;
        facebookSignin.OnWritePermitted += OnFacebookDone;
        facebookSignin.OnWriteNotPermitted += OnFacebookDone;
        VIPManagerInstance.Instance.OnVIPEvent += OnVIPEvent;
    }

    private void OnFacebookDone()
    {
        ValidateUI();

        ShowHomeButtons();
    }

    private void OnFacebookConnected(bool connected, string fbid)
    {
        ValidateUI();
    }

    private void OnVIPEvent(object sender, VIPEventArgs e)
    {
    }

    private void ValidateUI()
    {
        if (facebookLoginButton == null)
        {
            return;
        }

        if (FacebookConnect2.IsConnected)
        {
            facebookLoginButton.gameObject.SetActive(false);
        }
        else
        {
            facebookLoginButton.gameObject.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        VIPManagerInstance.Instance.OnVIPEvent -= OnVIPEvent;
    }

    void Start()
    {
        ThemeSong.LoadAndPlayThemeSong();

        if (!AppRegionMetaTable.Instance.IsRegionActive(AppRegionMeta.SelectedAppRegionId))
        {
            MsgBox.OneOption(
                "Restart",
                "Your region (" + AppRegionMetaTable.Instance.GetRegionName(AppRegionMeta.SelectedAppRegionId) + ") is no longer supported, application will restart now. Sorry for your inconvenience.",
                "Restart Now",
                () =>
                {
                    AppRegionMeta.DeleteSavedSelectedAppRegionId();
                });

            return;
        }

        UpdateVersionLabel(true);

        InitializeDone();
    }

    void InitializeDone()
    {
        UpdateVersionLabel(true);

        if (!SoftwareVersion.IsSupportedVersion)
        {
            MsgBox.OneOption(Locale.Strings.applicationUpdate, Locale.Strings.applicationUpdateRequire, Locale.Strings.update,
                () =>
                {
                    connectStatusLabel.text = Locale.Strings.applicationNotSupport;
                    connectStatusLabel.gameObject.SetActive(true);
                    Application.OpenURL(ClientSettings.AppDownloadPlatformURL);
                    return;
                });
        }
        else if (!SoftwareVersion.IsLastestVersion)
        {
            MsgBox.TwoOptions(Locale.Strings.applicationUpdate, Locale.Strings.applicationUpdateSuggest, Locale.Strings.update, Locale.Strings.later,
                () =>
                {
                    ShowHomeButtons();
                    Application.OpenURL(ClientSettings.AppDownloadPlatformURL);
                    return;
                },
                ShowHomeButtons);
        }
        else
        {
            ShowHomeButtons();
        }
    }

    private void ShowHomeButtons()
    {
        int frame = Time.frameCount;

        bool achiementDialogShown = false;

        CheckFacebookExpire((isSuccess) =>
        {
            DailyLoginDialogNewUI.CheckIn(() =>
            {
                AchievementCompleteDialogNewUI.TryRestorePendingAchievements(() =>
                {
                    ValidateUI();

                    if (!achiementDialogShown && frame == Time.frameCount)
                    {
                        bool showed = false;

                        if (!showed)
                        {
                            connectStatusLabel.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        if (connectStatusLabel != null)
                        {
                            connectStatusLabel.gameObject.SetActive(false);
                        }
                    }

                    TheGame.Reset();
                    TheGame.Set4KeyEasy();
                    TheGame.GameMode = TheGameMode.YouTube;

                }, null, () =>
                {
                    achiementDialogShown = true;
                });
            });
        });
    }

    private bool TryAutoSelectModeAndDifficulty()
    {
        if (homeVisitCount == 1 && !PlayerPrefSettings.WrapGetBool("HomeScreen_FirstTime", true))
        {
            // Try honor user setting
            TheGame.Reset();

            if (homeVisitCount == 1)
            {
                TheGame.GameMode = TheGame.UserPreferredGameMode == TheGameMode.None ? TheGameMode.YouTube : TheGame.UserPreferredGameMode;
            }
            else
            {
                TheGame.GameMode = TheGameMode.YouTube;
            }

            ScreenFader.FadeInNow();
            GoToSongSelect(() =>
            {
                TheGame.SetDifficultyAuto(TheGame.UserPreferredDifficulty);
            }, 999, false);

            return true;
        }
        else
        {
            TheGame.Reset();
            TheGame.Set4KeyEasy();
            TheGame.GameMode = TheGameMode.YouTube;

            return false;
        }
    }

    void GoToSongSelect(Action setup, float speed = 1.5f, bool playSfx = true)
    {
        if (loadLevel != null)
        {
            return;
        }

        facebookLoginButton.interactable = false;
        startButton.interactable = false;

        ScreenFader.FadeIn(speed, () =>
        {
            SongSelectScreen.ClearCacheSongFilter();

            //	cleare insearch information

            PageNavigator.ClearCurrentPageCache();
            ProductControlLister.ClearCurrentSearchKeyword();
            if (setup != null)
            {
                setup();
            }

            loadLevel = SceneManager.LoadSceneAsync(typeof(SongSelectScreen).Name);
        });
    }

    private void CheckFacebookExpire(Action<bool> callback)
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
        else if (FacebookConnect2.IsConnected && SoftwareVersion.forceFacebookSignOut && PlayerPrefSettings.GetInt("LatestFacebookLogin_AppBundleVersion", 0) < SoftwareVersion.bundleVersionCode)
        {
            facebookSignin.SignOut(callback);
        }
        else
        {
            callback(false);
        }
    }

    void UpdateVersionLabel(bool supportCheck)
    {
        var value = "V " + SoftwareVersion.CurrentVersionString;
#if RELEASE_WITH_DEBUG
        value += " (" + SoftwareVersion.bundleVersionCode + " D)";
#else
        value += " (" + SoftwareVersion.bundleVersionCode + ")";
#endif
        if (supportCheck)
        {
            if (!SoftwareVersion.IsSupportedVersion)
            {
                // Application Update Required
            }
            else if (!SoftwareVersion.IsLastestVersion)
            {
                string pkgName = string.Empty;
#if UNITY_ANDROID
                pkgName = "Google Play Store";
#endif
#if UNITY_IPHONE
                pkgName = "App Store";
#endif
                string text = Locale.Strings.applicationHasUpdate;
                text = text.Replace("XXXXX", pkgName);
                value += "  " + text;
            }
        }
        versionLabel.text = value;
    }

    void StartGPGS()
    {
        // Create client configuration
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();

        // Enable debugging output (recommended)
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

        // Initialize and activate the platform
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    void TryQuit()
    {
        if (quitting)
        {
            return;
        }
        quitting = true;
        MsgBox.TwoOptions(Locale.Strings.confirmQuit, Locale.Strings.applicationQuit, Locale.Strings.quit, Locale.Strings.cancel,
            () =>
            {
                GoToScreen(typeof(QuitScene));
            },
            () =>
            {
                quitting = false;
            },
            true, "qa2");
    }

    void GoToScreen(Type screen)
    {
        if (loadLevel != null)
        {
            return;
        }
        ScreenFader.FadeIn(2f, () =>
        {
            loadLevel = SceneManager.LoadSceneAsync(screen.Name);
        });
    }

    void Update()
    {
        FacebookRequest.TryShowRequestDialog();
    }

    public void PlayCall()
    {
        //	first try to ask fb signin
        if (PlayerPrefSettings.WrapGetBool("SuggestFacebook_FirstTime", true))
        {
            if (SuggestFacebook())
            {
                PlayerPrefSettings.WrapSetBool("SuggestFacebook_FirstTime", false);
                return;
            }
        }

        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonStart);
        GoToSongSelect(null, 1.5f);
    }

    private bool SuggestFacebook()
    {
        bool showedfbMsg = false;
        if (!askedFacbookSignin && !FacebookConnect2.IsConnected)
        {
            MeldaniaAnalyticsTagManager.TrackEventFacebookSuggestionShow();
            MsgBox.TwoOptions(
                Locale.Strings.Facebook
                , Locale.Strings.facebookRecommend
                , Locale.Strings.ok
                , Locale.Strings.later
                ,
                () =>
                {
                    MeldaniaAnalyticsTagManager.TrackEventFacebookSuggestionAccept();
                    facebookSignin.SignInFacebook();
                },
                () =>
                {
                    MeldaniaAnalyticsTagManager.TrackEventFacebookSuggestionCancel();
                }
                , false
                , "ic_facebook");

            askedFacbookSignin = true;
            showedfbMsg = true;
        }

        return showedfbMsg;
    }
}
