/*
 * Runs a modal pre-game dialog for one product. The static Show and _Instantiate pair closes any
 * previous dialog, creates a new one through GlobalManager, and stores the product id, mode flag
 * and callbacks before Start runs. Awake turns off other cameras and hooks the hardware back key.
 * Start then fills the labels, lays out the play buttons, and sets up the optional YouTube
 * preview, leaderboard, theme icon and live counter. Each play button checks the lock and the ad
 * state, applies the speed setting and hands off to PlayRequest. Close restores the cameras, fires
 * onClosed once and destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Meldania.Extra;
using UnityEngine.SceneManagement;

public class PreGameDialog : MonoBehaviour
{
    public UISprite backgroundSprite;
    public UIGrid currencyGrid;

    public ProductIcon icon;
    public YoutubeThumbnail iconYoutube;

    public UILabel nameLabel;
    public UILabel artistLabel;
    public UILabel musicLabelLabel;

    public GameObject leaderboardButton;

    public GameObject saleTag;
    public UILabel moreLabel;
    public GameObject itemsSlideViewUI;

    public CurrencyWidget tpWidget;
    public CurrencyWidget tcWidget;
    public CurrencyWidget ticketWidget;

    public GameObject buttonBuy;
    public UILabel buttonBuyLabel;

    public GameObject buttonFree;
    public GameObject buttonTP;
    public GameObject buttonTC;
    public GameObject buttonTicket;

    public UILabel freeButtonLabel;

    public PriceWidget tpPrice;
    public PriceWidget tcPrice;
    public PriceWidget ticketPrice;

    public GameObject button_rightPosition;
    public GameObject button_centerPosition;
    public GameObject button_leftPosition;

    public UILabel tpButtonSubtitle;
    public UILabel tcButtonSubtitle;
    public UILabel ticketButtonSubtitle;
    public UILabel freeButtonSubtitle;

    public GameObject filterTabs;

    public PreGameItemTable preGameItemTable;

    public TrophyWindow trophyWindow;
    public PreGameSpeedAdjuster speedAdjuster;
    public IncentAdComponent incentAdComponent;
    public IncentAdComponent incentAdComponentCircle;
    /// <summary>
    /// The ad component the dialog actually consults. Awake sets it to incentAdComponent, and
    /// Close, the leaderboard and every play button read its IsAdShowing, so it must be set before
    /// any of them can run.
    /// </summary>
    IncentAdComponent incentAdCurrent;
    public PreGameModeSelect modeSelect;
    public PreGameDialogDescription descriptionBox;

    public GameObject youtubeRoot;
    public MediaPlayerCtrl youtubePlayer;
    public UISprite playYoutubeButton;
    public UISprite youtubeLoading;
    /// <summary>
    /// Preset name passed to YoutubeQualityPreset.Get for the preview, both when checking the cache
    /// and when streaming or downloading.
    /// </summary>
    const string YOUTUBE_PREVIEW_QUALITY = "240p";
    /// <summary>
    /// Becomes true only once a URI has been loaded into the player; from then on PlayYoutube
    /// toggles pause and resume instead of starting a new load.
    /// </summary>
    bool youtubeStarted = false;
    bool playingYoutube = false;
    /// <summary>
    /// True while a download started by CacheVideo is running, so extra taps during the download
    /// are ignored.
    /// </summary>
    bool cachingYoutube = false;
    /// <summary>
    /// While true, Update polls the player each frame so the loading spinner can be hidden once it
    /// reports playing or paused.
    /// </summary>
    bool isYoutubeLoading = false;
    /// <summary>
    /// Handle delivered by CacheVideo's job callback, so OnDestroy can abort a download that is
    /// still running.
    /// </summary>
    public IOJob youtubeCachingJob;

    public VipSprite vipTag;
    public YoutubeQualityWidget youtubeQualityWidget;


    public AudioClip sfx_toggleDifficulty;
    public DifficultyLabel difficultyLabel;
    public DifficultySprite difficultySprite;

    public GameObject leaderboard;
    public LeaderboardControl leaderboardControl;

    public ProductIcon ThemeIcon;
    public GameObject RankIcon;
    ProductIcon CurrentThemeIcon=null;
    /// <summary>
    /// One cloned RankIcon per difficulty, keyed by the difficulty's ToString, so toggling back to
    /// a difficulty reuses its clone instead of instantiating again.
    /// </summary>
    Dictionary<string, GameObject> RankIconList = new Dictionary<string, GameObject>();

    /// <summary>
    /// NonSerialized keeps Unity from saving these sums with the object, so each new dialog starts
    /// them at zero.
    /// </summary>
    [NonSerialized]
    public int AntiMissSum = 0;
    [NonSerialized]
    public int AutoPerfectSum = 0;
    public UILabel AntiMissSumLabel;
    public UILabel AutoPerfectSumLabel;

    public PreGameStateController StateController = null;
    public GuardiansPreGameManager GuardiansManager = null;

    LiveCountStreamer liveCount;
    public UILabel LiveCountLabel;
    public GameObject liveCountRoot;
    public GameObject speedAdjustRoot;

    /// <summary>
    /// Interval passed to LiveCountStreamer.StartStream in Start.
    /// </summary>
    const int LIVECOUNT_UPDATE_INTERVAL = 7;


    /// <summary>
    /// Sets up state that does not depend on the product; Start handles the product-dependent UI.
    /// </summary>
    void Awake()
    {
        // Close is registered here and unregistered in OnDestroy with the same delegate, so the
        // back key only reaches a live dialog.
        HardwareBack.Register(Close);

        // The currency bias is reset both when the dialog opens and when it is destroyed.
        AccountPortal.ResetAllCurrencyBias();

        // Kept hidden here; Start shows it only if Show was called with enableBackground.
        backgroundSprite.enabled = false;

        string currentsceneName = SceneManager.GetActiveScene().name;
        // Compares the scene name with type names, so these scenes must be named exactly after
        // their classes.
        if (currentsceneName == typeof(SongInfoScreen).Name || currentsceneName == typeof(GamePlayScreen).Name)
        {
            leaderboardButton.SetActive(false);
        }

        // May be replaced right away by createRankIcon, which points trophyWindow at the
        // TrophyWindow inside the active rank icon clone.
        trophyWindow.pregameDialogToRestart = this;

        if (currentsceneName == typeof(GamePlayScreen).Name)
        {
            modeSelect.gameObject.SetActive(false);
        }
        // Every camera this disables is recorded, and Close puts them back through EnableCameras.
        DisableCameras();

        createRankIcon();

        incentAdCurrent = incentAdComponent;
        incentAdCurrent.gameObject.SetActive(true);

        // Same null test as in Start, so liveCount exists whenever Start streams into it.
        if (liveCountRoot != null)
        {
            liveCountRoot.SetActive(false);
            liveCount = gameObject.AddComponent<LiveCountStreamer>();
        }
    }

    void YoutubeQualityWidget_Toggled(bool on)
    {
        // The ad component is hidden while the quality toggle is on and shown again when it is
        // off.
        incentAdCurrent.gameObject.SetActive(!on);
    }

    public void ChangeMode(GamePlayMode mode)
    {
        // Only updates the local flag and the global mode; the buttons and texts are not rebuilt
        // here.
        isThapsterMode = (mode == GamePlayMode.Thapster);
        TheGame.GamePlayMode = mode;
    }
    //----[Buttons Texts]

    void UpdateLocalizedTexts()
    {
        tpButtonSubtitle.text = Locale.Strings.PreGameDialog_start;
        tcButtonSubtitle.text = Locale.Strings.PreGameDialog_start;
        ticketButtonSubtitle.text = Locale.Strings.PreGameDialog_start;

        {
            // The free button gets the trial text only when a trial is valid. The placeholder is
            // replaced with the trial length, so a TrialLength of 30 turns "XXXXX" into "30".
            string text = PlayRequest.IsTrialValid(isThapsterMode, productId) ? Locale.Strings.PreGameDialog_trialLength : Locale.Strings.PreGameDialog_start;
            text = text.Replace("XXXXX", GamePlayScreen.TrialLength.ToString());

            freeButtonSubtitle.text = text;
        }

        buttonBuyLabel.text = Locale.Strings.PreGameDialog_BuySong;

        moreLabel.text = Locale.Strings.PreGameDialog_More;
    }
    //----[Camera]

    void DisableCameras()
    {
        // Rebuilt on each call, so it holds only the cameras this call switched off.
        disabledCameras = new List<Camera>();
        Camera[] cameras = GameObject.FindObjectsOfType<Camera>();
        foreach (Camera cam in cameras)
        {
            // A camera is kept only when its mask is exactly one listed layer. A camera that
            // renders, say, both PreGameDialog and Default matches none of these single-bit tests
            // and is switched off.
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("PreGameDialog"))) continue;
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("PreGameDialog2"))) continue;
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("PreGameDialog3"))) continue;
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("2D Background"))) continue;
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("Default"))) continue;
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("ParticleBackground"))) continue;
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("Tutorial"))) continue;
            if (cam.cullingMask == (1 << LayerMask.NameToLayer("RandomReward"))) continue;

            // Cameras that were already off are not recorded, so EnableCameras will not switch on
            // cameras that were off before the dialog opened.
            if (cam.enabled)
            {
                cam.enabled = false;
                // The NGUI UICamera is switched off too, which stops input from reaching the
                // hidden screens.
                if (cam.gameObject.GetComponent<UICamera>() != null)
                {
                    cam.gameObject.GetComponent<UICamera>().enabled = false;
                }
                disabledCameras.Add(cam);
            }
        }
    }
    void EnableCameras()
    {
        // Does nothing if DisableCameras never ran.
        if (disabledCameras == null) return;

        // Cameras destroyed since DisableCameras ran are no longer found, so they are skipped.
        // Clear makes a second call a no-op.
        Camera[] cameras = GameObject.FindObjectsOfType<Camera>();
        foreach (Camera cam in cameras)
        {
            if (disabledCameras.Contains(cam))
            {
                cam.enabled = true;
                if (cam.gameObject.GetComponent<UICamera>() != null)
                {
                    cam.gameObject.GetComponent<UICamera>().enabled = true;
                }
            }
        }
        disabledCameras.Clear();
    }

    void OnDestroy()
    {
        // Checked by the asynchronous YouTube callbacks, so a result that arrives after
        // destruction is dropped.
        isDestroyed = true;
        if (youtubeCachingJob != null)
        {
            youtubeCachingJob.Abort();
            youtubeCachingJob = null;
        }
        HardwareBack.Unregister(Close);

        AccountPortal.ResetAllCurrencyBias();
        // Pairs with the ThemeSong.FadeOut in StartPlayingYoutube.
        ThemeSong.FadeIn();
    }

    // Use this for initialization
    void Start()
    {
        // enableBackground was set by _Instantiate in the same call that created the dialog,
        // before Start could run.
        if (enableBackground)
        {
            backgroundSprite.enabled = true;
        }

        MeldaniaAnalyticsTagManager.TrackScreenPreGameDialog(ProductsTable.Instance.GetName(productId));

        {
            // Returns without doing anything when productId is empty.
            UpdateUI();

            // tutorial
            bool rval = Tutorial.TryInject(TutorialType.PreGameDialog, true);

            if (!rval)
            {
                // The BuySong tutorial is tried only when the PreGameDialog tutorial was not
                // injected.
                bool rval2 = Tutorial.TryInject(TutorialType.BuySong, true);

            }
        }
        {
            // Without a video id, the quality widget is blanked and dimmed to 0.4 alpha and the
            // speed adjuster is moved to its parent's origin. With one, the spinner stays hidden
            // until a tap on play.
            string youtubeId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);

            youtubeRoot.SetActive(false);

            if (string.IsNullOrEmpty(youtubeId))
            {
                youtubeQualityWidget.onRoot.SetActive(false);
                youtubeQualityWidget.offRoot.SetActive(false);

                youtubeQualityWidget.activeLabelOption.alpha = 0.4f;
                youtubeQualityWidget.activeLabelIcon.alpha = 0.4f;

                youtubeQualityWidget.activeLabelOption.text = "-";

                speedAdjustRoot.transform.localPosition = new Vector3(0f, 0f, 0f);
            }
            else
            {
                youtubeLoading.gameObject.SetActive(false);
                CheckAutoPlayYoutube();
            }
        }

        if (difficultyLabel != null)
            difficultyLabel.AutoSet();

        if (difficultySprite != null)
            difficultySprite.UpdateUI();

        if (leaderboard != null)
        {
            // Passing true also runs leaderboardControl.Setup before the refresh.
            UpdateLeaderboard(true);
        }

        if (ThemeIcon != null)
        {
            CreateThemeIcon();
        }

        if (liveCountRoot != null)
        {
            // Runs under the same condition under which Awake added liveCount.
            liveCount.StartStream(productId, LIVECOUNT_UPDATE_INTERVAL, LiveCountLabel);
            liveCount.SetAutoHide(liveCountRoot);
        }
    }

    public static void TryRestart()
    {
        // Uses whichever PreGameDialog is found in the scene; does nothing if there is none.
        PreGameDialog pgd = UnityEngine.Object.FindObjectOfType<PreGameDialog>();
        if (pgd != null)
        {
            pgd.Restart();
        }
    }

    public void Restart()
    {
        // Everything is copied first because Close destroys this object and clears these fields.
        Action cachedOnClosed = onClosed;
        Action cachedOnStarting = onStarting;
        string cachedProductId = productId;
        bool cachedIsThapsterMode = isThapsterMode;
        bool cachedEnableBackground = enableBackground;

        // onClosed is cleared before Close so the caller's close callback is not fired for a
        // restart; the cached copy goes to the new dialog instead.
        onClosed = null;
        Close();

        Show(cachedProductId, cachedIsThapsterMode, cachedOnClosed, cachedEnableBackground, cachedOnStarting);
    }


    /// <summary>
    /// Index 0 is the right slot, 1 the center and 2 the left; any higher index also lands on the
    /// left slot.
    /// </summary>
    Vector3 GetButtonPosition(int indexFromRight)
    {
        if (indexFromRight == 0) return button_rightPosition.transform.position;
        if (indexFromRight == 1) return button_centerPosition.transform.position;
        if (indexFromRight == 2) return button_leftPosition.transform.position;

        return button_leftPosition.transform.position;
    }

    void UpdateUI()
    {
        // UpdateUI bails out when productId is empty.
        if (string.IsNullOrEmpty(productId)) return;

        UpdateLocalizedTexts();

        preGameItemTable.Set(isThapsterMode);

        trophyWindow.Set(isThapsterMode, productId,TheGame.Mode, TheGame.Difficulty);

        // Mode selection is hidden here in every scene, not just the GamePlayScreen case handled
        // in Awake.
        modeSelect.gameObject.SetActive(false);
        nameLabel.text = ProductsTable.Instance.GetDisplayName(productId);

        // The NGUI color tag prefix colors the artist name.
        artistLabel.text = "[66FF99]" + ProductsTable.Instance.GetArtistName(productId);

        string labelID = ProductsTable.Instance.GetLabelId(productId);
        string labelName = MusicLabelsTable.Instance.GetMusicLabelName(labelID);
        musicLabelLabel.text = !string.IsNullOrEmpty(labelName) ? labelName : string.Empty;

        if (iconYoutube != null)
        {
            string youtubeId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);
            if (string.IsNullOrEmpty(youtubeId))
            {
                string variation = string.Empty;
                if (ProductsTable.Instance.GetProductType(productId) == "Level")
                    variation = "icon";

                // The thumbnail's previous y scale is kept across Load and applied to both x and y
                // afterwards.
                float scale = iconYoutube.thumbnailTexture.transform.localScale.y;
                iconYoutube.Load(productId, variation);
                iconYoutube.thumbnailTexture.transform.localScale = new Vector3(scale, scale);
            }
            else
            {
                iconYoutube.Load(youtubeId);
            }
        }
        else
        {
            icon.Set(productId);
        }

        // The sale tag is shown only when the product is discounted and not already owned.
        saleTag.SetActive(ProductsTable.Instance.IsDiscounting(productId) && !InventoryTable.Instance.HasProduct(productId));

        // All buttons are hidden first, and each branch below re-enables only the ones it needs.
        // positionIndexToSet counts the buttons shown so far, so they fill the slots from right to
        // left.
        buttonBuy.gameObject.SetActive(false);

        buttonFree.gameObject.SetActive(false);
        buttonTP.gameObject.SetActive(false);
        buttonTC.gameObject.SetActive(false);
        buttonTicket.gameObject.SetActive(false);

        int positionIndexToSet = 0;

        string playmode = PlayRequest.PredictPlayMode(isThapsterMode, productId);
        // Arcade modes get paid buttons. For example, a non-Thapster song with a valid trial,
        // ThapCoin allowed and shopping enabled gets free on the right, TC in the center and TP on
        // the left.
        if (playmode == "Arcade" || playmode == "DcArcade")
        {
            // arcade
            {
                if (PlayRequest.IsTrialValid(isThapsterMode, productId))
                {
                    freeButtonLabel.text = Locale.Strings.PreGameDialog_trial;
                    buttonFree.gameObject.SetActive(true);

                    UpdateLockIconAndVIP_UI();

                    buttonFree.transform.position = GetButtonPosition(positionIndexToSet++);
                }
                // Thapster mode offers only the ticket button besides a trial; the TC and TP
                // buttons stay hidden.
                if (isThapsterMode)
                {
                    buttonTicket.gameObject.SetActive(true);

                    buttonTicket.transform.position = GetButtonPosition(positionIndexToSet++);

                    ticketPrice.Setup(ConversionKey.TmTicket,ProductsTable.Instance.GetThapsterModeTicket(productId));

                }
                else
                {
                    // coin button
                    bool songPurchasableByThapCoin = ProductsTable.Instance.IsAllowThapCoin(productId);
                    bool thapPointsShopEnabled = ClientSettings.IsShoppingEnabled;
                    if (songPurchasableByThapCoin)
                    {
                        buttonTC.gameObject.SetActive(true);

                        buttonTC.transform.position = GetButtonPosition(positionIndexToSet++);

                        tcPrice.Setup(ConversionKey.ThapCoin,ProductsTable.Instance.GetArcadeThapCoin(productId));
                    }

                    // has point button
                    if (thapPointsShopEnabled)
                    {
                        buttonTP.gameObject.SetActive(true);

                        buttonTP.transform.position = GetButtonPosition(positionIndexToSet++);

                        // The TP price shown is the discounted arcade value.
                        tpPrice.Setup(ConversionKey.ThapPoint,ProductsTable.Instance.GetDiscountedArcadeThapPoint(productId));
                    }
                }
            }
        }
        else
        {
            // free
            {
                int limit = ProductsTable.Instance.GetFreeDailyLimit(productId);
                // Other modes get a single free-style button. Free with a positive daily limit
                // shows the quota, using the event text for FSD promotions; Purchased shows its
                // own text; anything else, including Pass, shows plain free.
                if (playmode == "Free" && limit > 0)
                {
                    if (Promotions.IsFSD(productId))
                    {
                        freeButtonLabel.text = "[58ACFA]" + Locale.Strings.productEvent + " [FFFFFF]" + ProductsTable.Instance.GetFreeQuotaString(productId);
                    }
                    else
                    {
                        freeButtonLabel.text = "[87F717]" + Locale.Strings.productFreeToday + " [FFFFFF]" + ProductsTable.Instance.GetFreeQuotaString(productId);
                    }
                }
                else if (playmode == "Purchased")
                {
                    freeButtonLabel.text = "[F5E976]" + Locale.Strings.productPurchased;
                }
                else
                {
                    freeButtonLabel.text = "[87F717]" + Locale.Strings.productFree;
                }

                buttonFree.gameObject.SetActive(true);

                UpdateLockIconAndVIP_UI();

                buttonFree.transform.position = GetButtonPosition(positionIndexToSet++);
            }
        }
    }

    void UpdateLockIconAndVIP_UI()
    {
        // VIP tag
        vipTag.gameObject.SetActive((ProductLocker.IsLockedSong(productId, Lane.None, Difficulty.None)) ? false : ProductsTable.Instance.IsVIP(productId));

        // lock icon
        PreGameLockIconController lockIcon = buttonFree.GetComponent<PreGameLockIconController>();
        if (lockIcon != null)
        {
            lockIcon.UpdateLockIcon(productId);
        }
    }

    void Update()
    {
        // Polls only while a load is pending; StartPlayingYoutube(null) also clears the flag on
        // failure.
        if (isYoutubeLoading)
        {
            if (youtubePlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING ||
                youtubePlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
            {
                isYoutubeLoading = false;
                youtubeLoading.gameObject.SetActive(false);
            }
        }
    }
    //----[Youtube Video Player]

    void CheckAutoPlayYoutube()
    {
    }

    bool isDefaultThapsterMode = false;
    /// <summary>
    /// The first tap starts a load and later taps toggle pause. Loading takes one of three paths: a
    /// cached file plays at once, streaming asks for a URL asynchronously, or the video is
    /// downloaded to the cache first.
    /// </summary>
    void PlayYoutube()
    {
        string videoid = ((object)ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId)).ToString();
        MeldaniaAnalyticsTagManager.TrackEventPreviewVideoClick(videoid);
        if (youtubeStarted)
        {
            if (playingYoutube)
            {
                MeldaniaAnalyticsTagManager.TrackEventPreviewVideoPause(videoid);

                youtubePlayer.Pause();
                playingYoutube = false;
                playYoutubeButton.enabled = true;
            }
            else
            {
                MeldaniaAnalyticsTagManager.TrackEventPreviewVideoResume(videoid);

                youtubePlayer.Play();
                playingYoutube = true;
                playYoutubeButton.enabled = false;
            }
        }
        else
        {
            // Ignores taps while a download is already running.
            if (cachingYoutube) return;

            isYoutubeLoading = true;
            youtubeLoading.gameObject.SetActive(true);

            YoutubeQualityPreset videoQuality = YoutubeQualityPreset.Get(YOUTUBE_PREVIEW_QUALITY);

            // The play button stays hidden until playback fails or the user pauses.
            playYoutubeButton.enabled = false;

            string youtubeId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);
            if (string.IsNullOrEmpty(youtubeId) == false)
            {
                if (Youtube.HasCache(youtubeId, videoQuality))
                {
                    MeldaniaAnalyticsTagManager.TrackEventPreviewVideoPlayCache(videoid);
                    StartPlayingYoutube(Youtube.GetAbsoluteCacheUri(youtubeId, videoQuality));
                }
                else
                {
                    if (ApplicationHelper.ShouldUseVideoStreaming)
                    {
                        MeldaniaAnalyticsTagManager.TrackEventPreviewVideoPlay(videoid);
                        // Set before the URL arrives; StartPlayingYoutube sets it again on success
                        // and clears it on failure.
                        playingYoutube = true;

                        Youtube.RequestVideoAsync(youtubeId, videoQuality
                            , (string url) =>
                            {
                                // The callback may arrive after Close; the isDestroyed flag keeps
                                // it from touching the destroyed dialog.
                                if (isDestroyed) return;
                                StartPlayingYoutube(url);
                            });
                    }
                    else
                    {
                        // set caching state

                        cachingYoutube = true;

                        // CacheVideo takes two callbacks. The first runs on completion with the
                        // cache path; an empty path goes to StartPlayingYoutube(null), which
                        // resets the UI so the next tap retries. The second hands over the job
                        // handle.
                        Youtube.CacheVideo(youtubeId, videoQuality
                            , (cachePath) =>
                            {
                                if (isDestroyed) return;

                                // clear caching handle
                                youtubeCachingJob = null;
                                cachingYoutube = false;

                                // start video

                                if (playingYoutube == false)
                                {
                                    if (string.IsNullOrEmpty(cachePath) == false)
                                    {
                                        StartPlayingYoutube(MeldaniaCache.GetAbsoluteCacheUri(cachePath));
                                    }
                                    else
                                    {
                                        StartPlayingYoutube(null);
                                    }
                                }
                            },
                            (job) =>
                            {
                                // A job that reports in after destruction is aborted at once
                                // rather than stored.
                                if (isDestroyed)
                                {
                                    job.Abort();
                                    return;
                                }

                                // set caching handle
                                this.youtubeCachingJob = job;
                            });
                    }
                }
            }
            else
            {
                // Without a video id the preview root is removed entirely.
                Destroy(youtubeRoot);
            }
        }
    }

    /// <summary>
    /// An empty URI counts as failure. All loading state is cleared and the play button reappears,
    /// and youtubeStarted stays false so the next tap starts over.
    /// </summary>
    void StartPlayingYoutube(string uri)
    {
        if (string.IsNullOrEmpty(uri))
        {
            playingYoutube = false;
            isYoutubeLoading = false;
            youtubeLoading.gameObject.SetActive(false);
            playYoutubeButton.enabled = true;
            return;
        }

        youtubeStarted = true;
        playingYoutube = true;

        youtubePlayer.Load(uri);
        // Fades out the menu music while the preview plays; OnDestroy fades it back in.
        ThemeSong.FadeOut();
    }

    //----[Buttons]

    void BuyCall()
    {
    }

    void LeaderboardCall()
    {
        // Does nothing when SongInfoScreen is already the active scene.
        if (SceneManager.GetActiveScene().name == typeof(SongInfoScreen).Name)
        {
            return;
        }

        // ignore in ad playback
        if (incentAdCurrent.IsAdShowing)
        {
            return;
        }

        MeldaniaAnalyticsTagManager.TrackEventClickSongInfo(ProductsTable.Instance.GetName(productId));
        // The statics are assigned inside the fade callback, just before the load, so
        // SongInfoScreen reads this product and knows which scene to return to.
        ScreenFader.FadeIn(2.0f, () =>
        {
            SongInfoScreen.productId = productId;
            SongInfoScreen.overrideBackScreen = SceneManager.GetActiveScene().name;
            TheGame.LevelId = productId;
            SceneManager.LoadScene(typeof(SongInfoScreen).Name);
        });
    }

    void GetRewardCall()
    {
        incentAdCurrent.TryShowCachedVideo();
    }

    /// <summary>
    /// Checks run in order: lock, ad, trial, VIP, then the mobile data alert. A valid trial skips
    /// the VIP and alert checks.
    /// </summary>
    void PlayCall_Free()
    {
        MeldaniaAnalyticsTagManager.TrackEventPreGame("click play");

        if (ProductLocker.IsLockedSong(productId, Lane.None, Difficulty.None))
        {
            ProductLocker.ShowDialog(productId, TheGame.Lane, TheGame.Difficulty);
            return;
        }

        if (incentAdCurrent.IsAdShowing)
        {
            return;
        }

        // trial
        if (PlayRequest.IsTrialValid(isThapsterMode, productId))
        {
            InitPlay();

            MeldaniaAnalyticsTagManager.TrackEventPreGamePlayButton(nameLabel.text, "Trial");

            PlayRequest.StartGame_TrialPlay(productId, onStarting);
        }
        else
        {
            // check VIP
            if (ProductsTable.Instance.IsVIP(productId) && VIPManagerInstance.Instance.IsActive() == false)
            {
                VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.PremiumSong, "PreGame_VIPSong");

                return;
            }

            // alert mobile data
            if (ProductsTable.Instance.IsYouTubeVideoLevel(productId))
            {
                // When TryAlert returns true, play waits for the message box: confirm calls
                // DoPlayFree, and cancel calls ClearMemorizedSessionAlert for this alert type.
                // When it returns false, play goes straight on.
                if (Alerts.TryAlert(AlertType.MobileDataCharge, () =>
                {
                    MeldaniaAnalyticsTagManager.TrackEventMobileDataWarning();
                    MeldaniaAnalyticsTagManager.TrackScreenMobileDataWarning();
                    MsgBox.TwoOptions(Locale.Strings.warning, Locale.Strings.warning_streamingVideo,
                    Locale.Strings.play, Locale.Strings.cancel,
                    () =>
                    {
                        MeldaniaAnalyticsTagManager.TrackEventMobileDataWarningConfirm();
                        DoPlayFree();
                    },
                    () =>
                    {
                        MeldaniaAnalyticsTagManager.TrackEventMobileDataWarningCancel();
                        Alerts.ClearMemorizedSessionAlert(AlertType.MobileDataCharge);
                    }
                    );
                }
                ))
                {
                    return;
                }
            }
            DoPlayFree();
        }
    }

    void GetThemeAndGuardiansSelection(out string selectedThemeProductId, out string[] selectedGuardianInstanceIds)
    {
        // The guardian ids are looked up by the selected theme id. Only the TP, TC and ticket
        // starts receive them.
        selectedThemeProductId = UserTheme.LastSelectedTheme;
        selectedGuardianInstanceIds = GuardianOrderCache.Get(selectedThemeProductId, true);
    }

    void DoPlayFree()
    {
        // The mode is predicted again here, because the alert may delay this call. Modes other
        // than Free, Purchased or Pass start nothing.
        var playMode = PlayRequest.PredictPlayMode(isThapsterMode, productId);
        if (playMode == "Free")
        {
            MeldaniaAnalyticsTagManager.TrackEventPreGame("click play");

            InitPlay();

            PlayRequest.StartGame_FreePlay(productId, preGameItemTable.GenerateEnabledItemArray(), onStarting);
        }
        else if (playMode == "Purchased")
        {
            MeldaniaAnalyticsTagManager.TrackEventPreGamePlayButton(nameLabel.text, "Purchased");

            InitPlay();

            PlayRequest.StartGame_PurchasedPlay(productId, preGameItemTable.GenerateEnabledItemArray(), onStarting);
        }
        else if (playMode == "Pass")
        {
            InitPlay();

            PlayRequest.StartGame_PassPlay(productId, preGameItemTable.GenerateEnabledItemArray(), onStarting);
        }
    }

    /// <summary>
    /// PlayCall_TC and PlayCall_Ticket follow the same order: lock check, analytics, ad check,
    /// speed, then the matching PlayRequest start with the theme and guardians.
    /// </summary>
    void PlayCall_TP()
    {
        if (ProductLocker.IsLockedSong(productId, Lane.None, Difficulty.None))
        {
            ProductLocker.ShowDialog(productId, TheGame.Lane, TheGame.Difficulty);
            return;
        }

        MeldaniaAnalyticsTagManager.TrackEventPreGamePlayButton(nameLabel.text, "TP");

        if (incentAdCurrent.IsAdShowing)
        {
            return;
        }

        InitPlay();

        string themeID = null;
        string[] guardianIDs = null;
        GetThemeAndGuardiansSelection(out themeID, out guardianIDs);

        PlayRequest.StartGame_TP(isThapsterMode, productId, preGameItemTable.GenerateEnabledItemArray(), null, onStarting, themeID, guardianIDs);
    }

    void PlayCall_TC()
    {
        if (ProductLocker.IsLockedSong(productId, Lane.None, Difficulty.None))
        {
            ProductLocker.ShowDialog(productId, TheGame.Lane, TheGame.Difficulty);
            return;
        }

        MeldaniaAnalyticsTagManager.TrackEventPreGamePlayButton(nameLabel.text, "TC");

        if (incentAdCurrent.IsAdShowing)
        {
            return;
        }

        InitPlay();

        string themeID = null;
        string[] guardianIDs = null;
        GetThemeAndGuardiansSelection(out themeID, out guardianIDs);

        PlayRequest.StartGame_TC(isThapsterMode, productId, preGameItemTable.GenerateEnabledItemArray(), null, onStarting, themeID, guardianIDs);
    }

    void PlayCall_Ticket()
    {
        if (ProductLocker.IsLockedSong(productId, Lane.None, Difficulty.None))
        {
            ProductLocker.ShowDialog(productId, TheGame.Lane, TheGame.Difficulty);
            return;
        }

        MeldaniaAnalyticsTagManager.TrackEventPreGamePlayButton(nameLabel.text, "Ticket");

        if (incentAdCurrent.IsAdShowing)
        {
            return;
        }

        InitPlay();

        string themeID = null;
        string[] guardianIDs = null;
        GetThemeAndGuardiansSelection(out themeID, out guardianIDs);

        PlayRequest.StartGame_Ticket(isThapsterMode, productId, preGameItemTable.GenerateEnabledItemArray(), null, onStarting, themeID, guardianIDs);
    }

    /// <summary>
    /// Runs before every PlayRequest start, so the chosen speed is applied before the game begins.
    /// </summary>
    void InitPlay()
    {
        speedAdjuster.Apply();
    }

    void CloseCall()
    {
        MeldaniaAnalyticsTagManager.TrackEventPreGame("click back");

        Close();

        // refresh page to update UIs
        if (justBought == true)
        {
            PageNavigator.TryRefresh();
        }
    }

    bool justBought = false;

    void DifficultyToggleCall()
    {
        ToggleDifficulty();
    }

    void ToggleDifficulty()
    {
        // analytics
        MeldaniaAnalyticsTagManager.TrackEventPreGameChangeDiff("change difficulty");

        // The current difficulty's icon is hidden before the difficulty changes; createRankIcon
        // then shows or creates the icon for the new one. The indexer needs an icon to exist for
        // the current difficulty.
        RankIconList[TheGame.Difficulty.ToString()].SetActive(false);
        TheGame.ToggleNextDifficulty();

        GlobalManager.PlaySFX(sfx_toggleDifficulty);

        difficultyLabel.AutoSet();
        difficultySprite.UpdateUI();

        // update FSD/NEW states
        UpdateLockIconAndVIP_UI();

        createRankIcon();

        // Only refreshes; leaderboardControl.Setup is not called again with the new difficulty.
        leaderboardControl.Refresh();
    }

    void UpdateLeaderboard(bool requeryLeaderboard)
    {
        // release check
        if (ProductsTable.Instance.IsReleased(false, productId) == false
            || ProductsTable.Instance.IsExpired(false, productId) == true)
        {
            leaderboard.SetActive(false);
            return;
        }

        // content check
        if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)) == false)
        {
            leaderboard.SetActive(false);
            return;
        }

        leaderboard.SetActive(true);

        if (requeryLeaderboard == true)
        {
            leaderboardControl.Setup(false, productId, TheGame.Mode, TheGame.Difficulty);
        }

        leaderboardControl.Refresh();
    }

    // API
    public static PreGameDialog Show(string productId, bool isThapsterMode, Action onclose = null, bool enableBackground = false, Action onStarting = null, Action<bool> onToggleCallback = null)
    {
        // Returns the new instance, which is also reachable through Instance until Close clears
        // it.
        return _Instantiate(productId, isThapsterMode, onclose, enableBackground, onStarting);
    }

    public static PreGameDialog Instance
    {
        get
        {
            return _instance;
        }
    }

    // LocalMethods
    static PreGameDialog _instance = null;
    /// <summary>
    /// Any open dialog is closed first. The fields are set right after creation, before Start runs,
    /// and TheGame.IsThapsterMode is updated globally as well.
    /// </summary>
    static PreGameDialog _Instantiate(string productId, bool isThapsterMode, Action onClosed, bool enableBackground, Action onStarting)
    {

        if (_instance != null)
        {
            _instance.Close();
            _instance = null;
        }

        _instance = GlobalManager.instance.CreatePreGameDialog();
        _instance.onClosed = onClosed;
        _instance.onStarting = onStarting;
        _instance.productId = productId;
        _instance.isThapsterMode = isThapsterMode;
        _instance.enableBackground = enableBackground;
        TheGame.IsThapsterMode = isThapsterMode;

        return _instance;
    }

    List<Camera> disabledCameras;
    Action onClosed;
    Action onStarting;
    string productId;
    bool isThapsterMode;
    bool enableBackground;
    bool isDestroyed = false;

    void Close()
    {
        // ignore in ad playback
        if (incentAdCurrent.IsAdShowing)
        {
            return;
        }

        EnableCameras();
        _instance = null;
        // onClosed is nulled after it fires, so a repeated Close cannot fire it twice.
        if (onClosed != null)
        {
            onClosed();

            onClosed = null;
        }

        if (onStarting != null)
        {
            onStarting = null;
        }

        // DestroyImmediate runs OnDestroy before Close returns, so the unregister and the job
        // abort happen here.
        DestroyImmediate(gameObject);
    }

    /// <summary>
    /// The RankIcon template is never shown itself. Each clone copies its parent, local position
    /// and scale.
    /// </summary>
    void createRankIcon()
    {
        GameObject instansiateRankIcon;

        if (RankIconList.TryGetValue(TheGame.Difficulty.ToString(), out instansiateRankIcon))
        {
            instansiateRankIcon.SetActive(true);
        }
        else {
            instansiateRankIcon = Instantiate(RankIcon);
            instansiateRankIcon.transform.parent = RankIcon.transform.parent; // 親を再設定
            instansiateRankIcon.transform.localPosition = RankIcon.transform.localPosition; // 座標を再設定
            instansiateRankIcon.transform.localScale = RankIcon.transform.localScale; // スケールを再設定
            instansiateRankIcon.SetActive(true); // 生成したオブジェクトをアクティブにする
            RankIconList.Add(TheGame.Difficulty.ToString(), instansiateRankIcon);
        }
        // trophyWindow is retargeted to the TrophyWindow in the active clone and set for the
        // current difficulty; it becomes null if the clone has none.
        trophyWindow = instansiateRankIcon.GetComponentInChildren<TrophyWindow>();
        if (trophyWindow != null)
        {
            trophyWindow.Set(isThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
            trophyWindow.pregameDialogToRestart = this;
        }
    }

    public void ShowGuardianDialog()
    {
        MeldaniaAnalyticsTagManager.TrackEventPreGame("click theme button");
        // The default guardian state is set before the dialog opens. Its close callback rebuilds
        // the theme icon and resets GuardiansManager.
        StateController.SetDefaultGuardianState();

        GuardiansDialog.Show(true,  () =>
        {     
            CreateThemeIcon();
            GuardiansManager.SetupState();
        });
    }


    //変更後のThemeアイコンを生成する
    public void CreateThemeIcon()
    {
        // Destroy is deferred to the end of the frame, so the old and new icons coexist briefly.
        if (CurrentThemeIcon != null && CurrentThemeIcon.gameObject != null)
        {
            Destroy(CurrentThemeIcon.gameObject);
        }
        CurrentThemeIcon = Instantiate<ProductIcon>(ThemeIcon);
        // Passing false for worldPositionStays keeps the clone's local transform under the
        // template's parent.
        CurrentThemeIcon.transform.SetParent(ThemeIcon.gameObject.transform.parent, false);
        CurrentThemeIcon.gameObject.SetActive(true);
        CurrentThemeIcon.Set(UserTheme.LastSelectedTheme);
    }
}
