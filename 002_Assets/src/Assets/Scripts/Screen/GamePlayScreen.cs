/*
 * Runs one play session of a level: the static Play methods turn the chosen items into four
 * effector flags, park the parameters in GamePlayScreenCross and load this scene, and Awake reads
 * them back through InitializeGame to set up the video or still background, note sequence,
 * textures, labels and best score. Update then moves through start-up (asset unload, media
 * readiness, power-up exchange), live play (progress slider, trial cut-off, death) and, once the
 * last key has disappeared, UpdateFinishGame's steps of score submission, random reward and a fade
 * to the next scene. Private flags such as started, lastKeyDisappeared, finishSubmitScoreProcess,
 * finishRandomRewardProcess and everythingFinished carry that progress between frames and async
 * callbacks. Pausing always cancels any running countdown, pauses the timer and pauses the auto
 * screenshot. OnDestroy unhooks the video events, stops the sequence if the game never finished
 * and disposes the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GamePlayScreen : MonoBehaviour
{
    // Objects
    public Canvas gamePlayCanvas;
    public GameObject speedEffector;
    public GameObject mirrorEffector;
    public GameObject hiddenEffector;
    public GameObject suddenEffector;
    public GameObject youtubeResolution;
    public Image speedBGImage;
    /// <summary>
    /// Read from GamePlayScreenCross.parameters in InitializeGame, then disposed and set to null in
    /// EndGame, so it is only valid between Awake and OnDestroy.
    /// </summary>
    internal GamePlayParameters parameters;
    public AudioSource audioSource;
    public CameraScript cameraScript; // stage
    public CameraScript notesCameraScript; // tap virtual objects
    public TapBarScript tapBarScript;
    public GroundScript groundScript;
    public Gameplay_Timer timer;
    public HitEval hitEval;
    public NumberDrawer bestScore;
    public TapEffects tapEffects;
    public LineGameVis gameVis;

    // Images
    public RawImage backgroundUI;
    public UITexture gradient;
    public UILabel NameLabel;
    public UILabel ArtistLabel;
    public UILabel MessageLabel;
    public Slider timeSlider;
    public UILabel multiplier;
    public GameObject multiplierUpButton;
    public GameObject multiplierDownButton;
    public GameObject halo1_Prefab;
    public GameObject halo2_Prefab;
    public Material halo2_Material;
    public Shader starShader;
    public GameObject frontUiPanel;
    public InGameOption ingameOptions_Prefab;
    /// <summary>
    /// Set in Update the first time hpEval reports death before the last key, so deadUI.Show runs
    /// once; isDead is read by SubmitScore and the final fade to skip the upload and return to song
    /// select.
    /// </summary>
    internal bool isDying;
    internal bool isDead;
    public GameObject expTcUIroot;
    public ExpAndTCGain_New expTcUI;
    public UISprite expTcGetRewardIcon;
    public UILabel expTcGetRewardLabel;
    public GameObject hpBarRoot;
    public InGameEndTrophy endTrophy;
    public InGamePauseMenu pauseMenu;
    public GameObject scoreOffset;
    public TrialEndDialog trialEnd_prefab;
    public UILabel trialLabel;
    /// <summary>
    /// Either backgroundCamera or backgroundCamera360, picked in InitializeGame's video branch; the
    /// other one is destroyed.
    /// </summary>
    private GameObject activebackgroundCamera;
    public GameObject backgroundCamera;
    public GameObject backgroundCamera360;

    /// <summary>
    /// The flat or 360 player chosen in video mode and handed to the timer as its media player.
    /// </summary>
    private MediaPlayerCtrl activeYoutubePlayer;
    public MediaPlayerCtrl youtubePlayer;
    public MediaPlayerCtrl youtubePlayer360;
    public GameObject youtubeLogoOverlay;
    public YoutubeQualityLabel youtubeQualityLabel;
    public GameObject youtubeSkipButton;
    public InGameStreamingRecovery streamingRecovery;
    
    /// <summary>
    /// Fallback for TrialLength when the stored value is missing, not an integer or outside 1..60.
    /// </summary>
    public static readonly DerpInt DEFAULT_TRAIL_PERIOD = 60;
    /// <summary>
    /// Filled from TrialLength at the end of InitializeGame; in a trial, Update pauses and shows
    /// the trial dialog once timer.time_audio passes it.
    /// </summary>
    private DerpInt trialPeriod = 0;
    public GameObject jarvisUIRoot;
    public UILabel jarvisNextSong;
    public UILabel jarvisNextArtist;
    public UISprite gradeSprite;
    public UITexture allCombo_Screenshot;
    public UITexture allPerfect_Screenshot;
    private AutoScreenshotComponent autoScreenshot;
    /// <summary>
    /// Account level captured in Start, before this play's score is submitted, so CheckUnlockSong
    /// can compare it with the level afterwards.
    /// </summary>
    private int beforeLevel;

    // Static
    private static bool useSpeedEffector = false;
    private static bool useMirrorEffector = false;
    private static bool useHiddenEffector = false;
    private static bool useSuddenEffector = false;

    /// <summary>
    /// Static hand-off slot between the scene that calls Play and this scene's Awake;
    /// InitializeGame clears it right after reading it.
    /// </summary>
    public static class GamePlayScreenCross
    {
        public static GamePlayParameters parameters;
    }

    public Text bestScoreText;
    public Text songNameText;
    public Text resolutionText;
    public Text speedText;

    public GameObject bgCanvasObj;
    public GuardiansGameplayManager guardiansManager;

    public GameObject youtubeLogo;

    #region Load Game

    /// <summary>
    /// Convenience overload with no items, forwarding to the item overload with a null item list.
    /// </summary>
    public static void Play(ILevelAssets assets, bool noFading = false)
    {
        Play(assets, null, noFading);
    }

    /// <summary>
    /// Wraps the assets and items into a new GamePlayParameters and forwards to the main Play.
    /// </summary>
    public static void Play(ILevelAssets assets, PreGameItemMeta[] useItems, bool noFading = false)
    {
        Play(new GamePlayParameters { assets = assets, useItems = useItems }, noFading);
    }

    /// <summary>
    /// Resets all four effector flags, then sets them from the item conversion keys; for example
    /// items SpeedX5 and Mirror give speed and mirror true, hidden and sudden false. Any of the
    /// three speed keys turns on the same speed effector.
    /// </summary>
    public static void Play(GamePlayParameters parameters, bool noFading = false)
    {
        // Cleared first so flags from an earlier play never carry into this one, including when
        // parameters or useItems is null.
        useSpeedEffector = useMirrorEffector = useHiddenEffector = useSuddenEffector = false;
        if (parameters != null && parameters.useItems != null)
        {
            foreach (PreGameItemMeta meta in parameters.useItems)
            {
                switch (meta.itemConversion.conversionKey)
                {
                    case ConversionKey.SpeedX4o5:
                    case ConversionKey.SpeedX5:
                    case ConversionKey.SpeedX0o5:
                        useSpeedEffector = true;
                        break;

                    case ConversionKey.Mirror:
                        useMirrorEffector = true;
                        break;

                    case ConversionKey.Hidden:
                        useHiddenEffector = true;
                        break;

                    case ConversionKey.Sudden:
                        useSuddenEffector = true;
                        break;
                }
            }
        }

        GamePlayScreenCross.parameters = parameters;

        // With noFading the scene loads at once; otherwise the load runs in the callback of a
        // 2-second ScreenFader.FadeIn.
        if (noFading == true)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(GamePlayScreen).Name);
            return;
        }

        ScreenFader.FadeIn(2.0f, () =>
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(GamePlayScreen).Name);
        });
    }

    /// <summary>
    /// Looks the graphic up by key in parameters.assets; only when one is found is the old texture
    /// unloaded and replaced through the ref, returning true. When nothing is found the target
    /// keeps its current texture and false is returned, which InitializeGame uses to fall back to
    /// another key.
    /// </summary>
    private bool AssignTexture(ILevelAssets download, string textureKey, ref Texture2D targetTexture)
    {
        Texture2D newTexture = parameters.assets.GetDownloadedGraphic(textureKey);
        if (newTexture != null)
        {
            ResourceHelper.Unload(ref targetTexture);

            targetTexture = newTexture;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called from Awake before anything else touches parameters. Clears song-select and search
    /// caches, takes the parameters out of the static slot, then configures background, timing,
    /// sequence, labels, skin textures, effectors and trial state in that order.
    /// </summary>
    private void InitializeGame()
    {
        SongSelectScreen.ClearCacheSongFilter();
        PageNavigator.ClearCurrentPageCache();
        ProductControlLister.ClearCurrentSearchKeyword();
        parameters = GamePlayScreenCross.parameters;
        GamePlayScreenCross.parameters = null;

        // With no level id or no assets nothing else is set up, so later code depending on labels,
        // audio or sequence finds them in their scene defaults.
        if (string.IsNullOrEmpty(TheGame.LevelId) == true
            || parameters.assets == null)
        {
            return;
        }
        
        // A skin's abilities become freeItems, which ExchangeAndUseItems later appends after the
        // player's chosen items.
        if (!string.IsNullOrEmpty(parameters.assets.SkinProductId))
        {
            parameters.freeItems = ProductsTable.Instance.GetSkinAbilities(parameters.assets.SkinProductId, TheGame.GamePlayMode);
        }

        // YouTube
        string cachedYoutubeAbsoluteUrl = parameters.assets.GetCachedYoutubeVideoAbsoluteUri();
        bool isYoutubeMode = false;
        // A non-empty cached video URL is what selects video mode; everything in this branch
        // depends on it.
        if (!string.IsNullOrEmpty(cachedYoutubeAbsoluteUrl))
        {
            isYoutubeMode = true;
            backgroundUI.gameObject.SetActive(false);
            gradient.gameObject.SetActive(false);

            // Activate Youtube player
            if ( ProductsTable.Instance.GetBackgroundYouTubeVideoIs360(TheGame.LevelId)
                 && SystemInfo.supportsGyroscope )
            {
                activeYoutubePlayer = youtubePlayer360;
                activebackgroundCamera = backgroundCamera360;
                Destroy(youtubePlayer.gameObject);
                Destroy(backgroundCamera);
            }
            else
            {
                activeYoutubePlayer = youtubePlayer;
                activebackgroundCamera = backgroundCamera;
                Destroy(youtubePlayer360.gameObject);
                Destroy(backgroundCamera360);
            }

            activebackgroundCamera.SetActive(true);
            activeYoutubePlayer.gameObject.SetActive(true);

            // Bind YouTube player to timer, do play/pause in timer
            timer.mediaPlayer = activeYoutubePlayer;
            timer.UseVideoMedia();
            ((timer.Media as SongMedia_Video)).Controller.ChangeStreamingURL(
                cachedYoutubeAbsoluteUrl,
                false,
                parameters.assets.GetCachedYoutubeVideoId(),
                parameters.assets.GetCachedYoutubeVideoQuality());
            ((timer.Media as SongMedia_Video)).Controller.StreamingStateChanged += StreamingStateChanged;
            ((timer.Media as SongMedia_Video)).Controller.YoutubeQualityChanged += YoutubeQualityChanged;
            // The recovery component watches this controller; it is destroyed in Update once the
            // last key disappears.
            streamingRecovery.SetMediaPlayerController(((timer.Media as SongMedia_Video)).Controller);

            // Video logo
            youtubeLogoOverlay.gameObject.SetActive(true);
            var quality = parameters.assets.GetCachedYoutubeVideoQuality();
            youtubeQualityLabel.Set(quality);
            //Original youtube UI
            youtubeResolution.SetActive(true);
            bgCanvasObj.SetActive(false);
            youtubeLogo.SetActive(true);
            youtubeMode = true;
        }
        else
        {
            // Still-image path: every video-only object is destroyed, and streamingRecovery is
            // nulled so the null checks in Update skip it.
            Destroy(youtubePlayer.gameObject);
            Destroy(youtubePlayer360.gameObject);
            Destroy(backgroundCamera360.gameObject);
            Destroy(youtubeQualityLabel.gameObject);
            Destroy(youtubeLogoOverlay);
            Destroy(streamingRecovery.gameObject);
            streamingRecovery = null;

            //original youtube(disable) ~
            youtubeResolution.SetActive(false);
            bgCanvasObj.SetActive(true);
            youtubeLogo.SetActive(false);
            youtubeMode = false;
        }

        Destroy(jarvisUIRoot);

        // Set timing correction
        TheGame.TimingCorrection = 0.0f;

        TheGame.State = TheGameState.InGame;

        ClientSettings.AutoPlay = false;
        ClientSettings.AutoPlay = false;
        // SpeedChanged keeps the multiplier label and the up/down buttons in step with the speed
        // multiplier.
        gameVis.speedMultiplier.RegisterListener(SpeedChanged);

        string timingCorrection = ProductsTable.Instance.GetTimingCorrection(TheGame.LevelId, isYoutubeMode);
        float timingCorrectionValue;
        // Parsed with the invariant culture so a value like "-0.12" reads the same on devices that
        // use a comma decimal separator.
        if (float.TryParse(timingCorrection, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out timingCorrectionValue))
        {
            TheGame.TimingCorrection = timingCorrectionValue;
        }

        ILevelAssets p = parameters.assets;

        // .ogg (which is actually .wav)
        audioSource.clip = p.GetDownloadedAudio(TheGame.Audio);

        // Started before LoadMidi; when midi is null it stays started with no notes loaded.
        SequenceData.Start();

        // .mid
        byte[] midi = p.GetDownloadedSequence(TheGame.Mode, TheGame.Difficulty);
        // In IsThapsterMode the set notes come from parameters.overrideSetNotes, or else from the
        // product table; in every other mode null is passed.
        List<int> customSetNotes = TheGame.IsThapsterMode ? parameters.overrideSetNotes : null;
        if ((TheGame.IsThapsterMode) && (customSetNotes == null))
        {
            string rawSetNotes = ProductsTable.Instance.GetSetNotes(TheGame.LevelId, TheGame.Lane, TheGame.Difficulty);
            customSetNotes = SetNoteHelper.Deserialize(rawSetNotes);
        }

        if (midi != null)
        {
            SequenceData.LoadMidi(midi, customSetNotes, isYoutubeMode);
        }

        timeSlider.value = 0;

        // Load song name and artist name
        string displayName = ProductsTable.Instance.GetDisplayName(TheGame.LevelId);
        // Keeps the label text non-null when the product has no display name.
        NameLabel.text = !String.IsNullOrEmpty(displayName) ? displayName : string.Empty;
        UIHelper.AutoScaleLabel(NameLabel);

        string artistId = ProductsTable.Instance.GetArtistId(TheGame.LevelId);
        string artistName = ArtistsTable.Instance.GetArtistName(artistId);

        // The " - " prefix lets the artist read after the name, e.g. "Song - Artist"; empty when
        // no artist name is found.
        ArtistLabel.text = !String.IsNullOrEmpty(artistName) ? " - " + artistName : string.Empty;
        UIHelper.AutoScaleLabel(ArtistLabel);

        if (songNameText != null)
        {
            // In video mode only the song name is shown; otherwise the artist label text (with its
            // " - ") is appended.
            songNameText.text = NameLabel.text + (youtubeMode ? string.Empty : (" " + ArtistLabel.text));
        }

        // .png
        Texture2D backgroundTexture = null;
        AssignTexture(p, "background", ref backgroundTexture);

        // The product's stored width and height give the aspect ratio; if either fails to parse,
        // both fall back to the texture's own size.
        if (backgroundTexture != null)
        {
            string songId = p.ProductId;

            string rawBgWidth = ProductsTable.Instance.GetAttribute(songId, GameModeKeys.GetGraphicWidthKey("background"));
            string rawBgHeight = ProductsTable.Instance.GetAttribute(songId, GameModeKeys.GetGraphicHeightKey("background"));

            int realWidth;
            int realHeight;

            if (!int.TryParse(rawBgWidth, out realWidth) || !int.TryParse(rawBgHeight, out realHeight))
            {
                realWidth = backgroundTexture.width;
                realHeight = backgroundTexture.height;
            }

            backgroundUI.texture = backgroundTexture;
            // Height is fixed at 1 and width is the image aspect, shrunk to the window aspect when
            // wider. Example: 1920x1080 image on a 1280x960 screen gives 1.778 against 1.333, so
            // the vector is scaled by 0.75 to (1.333, 0.75).
            float windowAspect = (float)Screen.width / (float)Screen.height;
            Vector2 backgroundSize = new Vector2((float)realWidth / (float)realHeight, 1.0f);
            if (backgroundSize.x > windowAspect)
            {
                backgroundSize *= (windowAspect / backgroundSize.x);
            }
            backgroundUI.transform.localScale = new Vector3(backgroundSize.x, backgroundSize.y, 1.0f);
            backgroundUI.gameObject.SetActive(true);
        }
        else
        {
            backgroundUI.gameObject.SetActive(false);
        }

        // Skin textures are applied only when the default theme is off. The v2 key button is
        // preferred; useKeyButtonV2 records which was found so Start picks the matching key
        // material.
        if (!Options.UseDefaultTheme)
        {
            AssignTexture(p, "tapeffect", ref tapEffects.explodeTexture);
            bool isV2 = AssignTexture(p, "keybuttonv2", ref gameVis.keyMeshTexture);
            if (!isV2)
            {
                AssignTexture(p, "keybutton", ref gameVis.keyMeshTexture);
            }
            else
            {
                useKeyButtonV2 = true;
            }

            AssignTexture(p, "tapbutton", ref tapBarScript.tapButtonTexture);
            AssignTexture(p, "laneatlas", ref groundScript.laneAtlasTexture);
            AssignTexture(p, "laneequalizer", ref groundScript.laneEqualizerTexture);
        }

        // Best score for this level, mode and difficulty; "n0" groups digits in the current
        // culture, e.g. 1234567 as "1,234,567" with a comma separator.
        int rawBestScore = AccountScoresTable.Instance.GetBestScore(TheGame.IsThapsterMode, TheGame.LevelId, TheGame.Mode, TheGame.Difficulty);
        bestScore.SetNumber(rawBestScore);
        if (bestScoreText != null)
        {
            bestScoreText.text = rawBestScore.ToString("n0");
        }

        if (resolutionText != null)
        {
            resolutionText.text = Options.PreferredYoutubeQuality;
        }

        if (speedText != null)
        {
            speedText.text = "x" + TheGame.Speed_Multiplier.ToString();
            // The speed text uses the X5 font colour when any speed item was chosen, matching
            // speedBGImage below.
            speedText.color = ColorPicker.GetColor(ColorPickerIndex.G, useSpeedEffector ? ColorPickerIndex.X5_Font : ColorPickerIndex.DefaultFont);
        }
       

        speedEffector.SetActive(useSpeedEffector);
        mirrorEffector.SetActive(useMirrorEffector);
        hiddenEffector.SetActive(useHiddenEffector);
        suddenEffector.SetActive(useSuddenEffector);

        speedBGImage.color = ColorPicker.GetColor(ColorPickerIndex.A, useSpeedEffector ? ColorPickerIndex.SpeedX5 : ColorPickerIndex.A0);

        expTcUIroot.SetActive(false);

        #region Halo line : amb_guardian_2
        // Skipped on low-end iOS and low graphics. The guardian bundle loaded here is released in
        // EndGame through UnloadAllGuardian.
        if (!ClientSettings.LowIOS && !Options.LowGraphics)
        {
            AssetBundle bundle = GuardianAssetHelper.GetGuardianBundle("guardian_2");
            if (bundle != null)
            {
                Texture2D tex = bundle.LoadAsset("amb_guardian_2") as Texture2D;

                if (tex != null)
                {
                    halo2_Material.mainTexture = tex;
                    halo1_Prefab = halo2_Prefab;
                }
            }
        }
        #endregion

        // Low graphics drops the gradient overlay entirely.
        if (Options.LowGraphics)
        {
            Destroy(gradient.gameObject);
        }

        ResourceHelper.Unload(ref starShader);
        halo1_Prefab = null;

        // Hides every power-up widget; they are shown again only by PostInitPowerUpUI once item
        // setup finishes.
        InitPowerUpUI();
        // Outside IsThapsterMode there is no HP bar, and the score block is moved to local y 0
        // while keeping its x and z.
        if (!TheGame.IsThapsterMode)
        {
            hpBarRoot.SetActive(false);
        }

        if (!TheGame.IsThapsterMode)
        {
            scoreOffset.transform.localPosition = new Vector3(
                scoreOffset.transform.localPosition.x,
                0f,
                scoreOffset.transform.localPosition.z);
        }

        trialPeriod = TrialLength;
        trialLabel.gameObject.SetActive(istrial);
    }

    private void YoutubeQualityChanged(YoutubeQualityPreset newQuality)
    {
        youtubeQualityLabel.Set(newQuality);
    }

    private void StreamingStateChanged(MediaPlayerController.StreamingState oldState, MediaPlayerController.StreamingState newState)
    {
        if (newState == MediaPlayerController.StreamingState.Error)
        {
            TryPause();
        }

        if (oldState == MediaPlayerController.StreamingState.ReadyToResume
            && newState == MediaPlayerController.StreamingState.Streaming)
        {
            gameVis.DoCountDown(false);
        }
    }

    /// <summary>
    /// Reads "TrialLength" from the game variables; "45" gives 45, while "0", "90" or "abc" all
    /// give the default.
    /// </summary>
    public static int TrialLength
    {
        get
        {
            string raw = GameVarsTable.Instance.GetValue("TrialLength");
            int val;
            if (int.TryParse(raw, out val) == false)
            {
                return DEFAULT_TRAIL_PERIOD;
            }

            if (val <= 0 || val > 60)
            {
                return DEFAULT_TRAIL_PERIOD;
            }

            return val;
        }
    }

    #endregion

    #region EndGame
    /// <summary>
    /// Called from OnDestroy. Removes the two video handlers so the controller no longer calls into
    /// a destroyed screen, stops the sequence and sets OffGame only if the finish steps never
    /// completed, then disposes the parameters and unloads guardian bundles.
    /// </summary>
    private void EndGame()
    {
        if (timer.Media is SongMedia_Video)
        {
            (timer.Media as SongMedia_Video).Controller.StreamingStateChanged -= StreamingStateChanged;
            (timer.Media as SongMedia_Video).Controller.YoutubeQualityChanged -= YoutubeQualityChanged;
        }

        if (everythingFinished == false)
        {
            SequenceData.Stop();
            TheGame.State = TheGameState.OffGame;
        }

        if (parameters != null)
        {
            parameters.Dispose();
            parameters = null;
        }

        GuardianAssetHelper.UnloadAllGuardian();
    }

    #endregion

    #region MonoBehaviour - Awake,Start,OnDestroy,Update
    
    /// <summary>
    /// istrial must be set before InitializeGame, which shows the trial label from it. The back
    /// button is tied to Pause, and the canvas is switched to world space on the first camera
    /// tagged "uGUICamera"; UpdateFinishGame later moves it to ScreenSpaceCamera.
    /// </summary>
    private void Awake()
    {
        istrial = (TheGame.Currency == "trial");
        TheGame.SessionStartPlayCount++;
        ApplicationHelper.ScreenAutoRotation = false;
        InitializeGame();
        HardwareBack.Register(Pause);

        GameObject[] cameras = GameObject.FindGameObjectsWithTag("uGUICamera");

        if (cameras.Length > 0 && gamePlayCanvas != null)
        {
            Camera c = cameras[0].GetComponent<Camera>();
            uGUIcamera = c;
            gamePlayCanvas.worldCamera = uGUIcamera;
            gamePlayCanvas.sortingLayerName = "UI";
            gamePlayCanvas.renderMode = RenderMode.WorldSpace;
        }
    }

    /// <summary>
    /// Runs after Awake, so parameters and SequenceData are already loaded. Records the level
    /// before play, sends analytics, selects the key material, and schedules each break on both the
    /// stage and the notes camera.
    /// </summary>
    private void Start()
    {
        beforeLevel = AccountPortal.CurrentAccountLevel;
        
        MeldaniaAnalyticsTagManager.TrackScreenPlayPerSong(NameLabel.text);
        MeldaniaAnalyticsTagManager.TrackEventThemeUsed(parameters);
        MeldaniaAnalyticsTagManager.TrackScreenThemeUsed(parameters, NameLabel.text);
        
        MeldaniaAnalyticsTagManager.TrackEventScreenGameplayVideo(NameLabel.text);

        if (useKeyButtonV2)
        {
            gameVis.SetKeyMaterialV2();
        }
        else
        {
            gameVis.SetKeyMaterialV1();
        }

        if (SequenceData.breaks != null)
        {
            foreach (BreakTimeInfo b in SequenceData.breaks)
            {
                cameraScript.ScheduleBreaktime(b);
                notesCameraScript.ScheduleBreaktime(b);
            }
        }

        // Only a skippable first break opens a skip window; its end time is the break end minus
        // timing correction, 3 seconds of countdown and 3 seconds of rewind. Example: endTime 30
        // and correction 0.1 give 23.9.
        if (SequenceData.breaks != null
            && SequenceData.breaks.Length > 0
            && SequenceData.breaks[0].skippable
            )
        {
            youtubeSkippablePeriod = true;
            youtubeSkipButton.SetActive(false);
            youtubeSkipCancelAudioTime = SequenceData.breaks[0].endTime
                                       - TheGame.TimingCorrection
                                       - 3f  // count down
                                       - 3f; // rewind
        }
        else
        {
            youtubeSkipButton.SetActive(false);
        }

        // Added here, so TryPause and DoGamePause, which call autoScreenshot.Pause, depend on
        // Start having run.
        autoScreenshot = gameObject.AddComponent<AutoScreenshotComponent>();
    }

    /// <summary>
    /// Closes the skip window for the rest of the play; Update no longer shows or checks the
    /// button.
    /// </summary>
    private void CancelSkipYoutube()
    {
        youtubeSkippablePeriod = false;
        youtubeSkipButton.SetActive(false);
    }

    /// <summary>
    /// Jumps audio to the first break's end minus correction, a 3-second countdown and half a
    /// second of lead. Example: endTime 30 and correction 0.1 give 26.4, so notes resume after the
    /// countdown.
    /// </summary>
    public void SkipYoutube()
    {
        MeldaniaAnalyticsTagManager.TrackEventSkipYoutube();
        youtubeSkipped = true;
        youtubeSkippablePeriod = false;
        youtubeSkipButton.SetActive(false);
        if (SequenceData.breaks.Length > 0)
        {
            timer.SetAudioTime(SequenceData.breaks[0].endTime
                               - TheGame.TimingCorrection
                               - 3f // count down
                               - 0.5f // in advance
                );
        }
    }

    /// <summary>
    /// Unregisters the back handler first, then runs EndGame and restores screen auto-rotation
    /// turned off in Awake.
    /// </summary>
    private void OnDestroy()
    {
        HardwareBack.Unregister(Pause);
        EndGame();
        ApplicationHelper.ScreenAutoRotation = true;
    }

    private void Update()
    {
        // During the skip window the button is shown once after 4 seconds of audio and removed at
        // the cancel time; with a cancel time of 23.9 it is visible from 4 to 23.9.
        if (youtubeSkippablePeriod
            && timer.time_audio > 4f )
        {
            if (youtubeSkipButtonShown == false)
            {
                youtubeSkipButton.SetActive(true);
                youtubeSkipButtonShown = true;
            }

            if (timer.time_audio >= youtubeSkipCancelAudioTime)
            {
                CancelSkipYoutube();
            }
        }

        // UpdateStartGame is polled every frame until it sets started.
        if (started == false)
        {
            UpdateStartGame();
        }

        // The intro lane wave waits for the stage camera's fade-in and then runs until it marks
        // itself done.
        if (introTouchWaveDone == false && cameraScript.fadingInDone)
        {
            UpdateIntroTouchWave();
        }

        if (started == true && everythingFinished == false)
        {
            timeSlider.value = timer.audioTimePercent;

            if (istrial)
            {
                // Once the trial time is passed the game pauses and shows the dialog; isPausing
                // then stays true, so this does not repeat each frame.
                if (timer.isPausing == false && timer.time_audio > trialPeriod)
                {
                    DoGamePause(ShowTrialDialog);
                }
            }
            else
            {
                if (lastKeyDisappeared == false)
                {
                    // The recovery component is dropped as soon as the last key vanishes
                    // immediately, before the later LastKeyDisappeared latch.
                    if (gameVis.LastKeyDisappearedImmediate && streamingRecovery != null)
                    {
                        Destroy(streamingRecovery.gameObject);
                        streamingRecovery = null;
                    } 

                    // Latched: once true, this block never runs again, so rank, screenshots and
                    // fade-out happen once.
                    lastKeyDisappeared = gameVis.LastKeyDisappeared;

                    if (lastKeyDisappeared)
                    {
                        Rank rank = hitEval.record.GetRank(TheGame.IsThapsterMode);
                        if (rank == Rank.Undefined)
                        {
                            gradeSprite.gameObject.SetActive(false);
                        }
                        else
                        {
                            // Sprite name is "rank_" plus the enum name, e.g. "rank_F"; an
                            // undefined rank hides the sprite instead.
                            gradeSprite.spriteName = "rank_" + rank;
                        }

                        // All-perfect wins over all-combo, so at most one overlay is shown.
                        if (hitEval.IsAllPerfect)
                        {
                            allPerfect_Screenshot.gameObject.SetActive(true);
                        }
                        else if (hitEval.IsAllCombo)
                        {
                            allCombo_Screenshot.gameObject.SetActive(true);
                        }

                        // Invoked by method name after half a second; renaming UpdateScreenshot
                        // would silently stop the saved result.
                        Invoke("UpdateScreenshot", 0.5f);
                        cameraScript.FadeOut(false);
                        notesCameraScript.FadeOut(false);
                    }
                }

                // Death only counts before the last key has gone; the early return skips the
                // finish step for this frame.
                if (lastKeyDisappeared == false && hitEval.hpEval.IsDead && isDying == false && isDead == false)
                {
                    isDying = true;
                    deadUI.Show();
                    return;
                }

                if (lastKeyDisappeared == true)
                {
                    // Everything should be ignored after this point
                    UpdateFinishGame();
                }
            }
        }
    }
    
    /// <summary>
    /// Pauses the auto screenshot, then saves its result.
    /// </summary>
    private void UpdateScreenshot()
    {
        autoScreenshot.Pause();
        autoScreenshot.SaveResult();
    }

    #endregion

    #region UpdateGame
    /// <summary>
    /// Keeps the beat at -3 until play starts. Waits 0.1 s of frame time, then requests
    /// UnloadUnusedAssets; when that is done and the media is ready, starts power-up setup once and
    /// returns each frame until powerUpInitialized, which may be set later in an exchange callback.
    /// Then warms up video, collects garbage, plays the timer and sets started.
    /// </summary>
    private void UpdateStartGame()
    {
        timer.currentBeat = -3.0f;

        if (asyncUnload == null)
        {
            time += Time.deltaTime;
            if (time >= 0.1f)
            {
                asyncUnload = Resources.UnloadUnusedAssets();
            }
        }
        else
        {
            if (asyncUnload.isDone == true
                && timer.Media.IsReady)
            {
                if (!powerUpInitialized)
                {
                    if (!powerUpInitializationStarted)
                    {
                        InitializePowerUps();
                    }

                    return;
                }
                if (timer.IsVideoMedia)
                {
                    (timer.Media as SongMedia_Video).Controller.WarmUp();
                }
                asyncUnload = null;
                GC.Collect();
                timer.Play();
                started = true;
            }
        }
    }

    float introTouchWaveTime;
    bool introTouchWaveDone;
    int introTouchWaveCount;

    /// <summary>
    /// Lights one lane per eighth of a second for 0.15 s. The lane follows elapsed time while the
    /// count rises by one per frame that lights a lane; the wave ends when the count equals the
    /// lane count. Example with 6 lanes: lanes 0,1,2… light at 0, 0.125, 0.25 s; if one frame jumps
    /// to 0.4 s, lane 3 lights and lanes in between are skipped.
    /// </summary>
    private void UpdateIntroTouchWave()
    {
        introTouchWaveTime += Time.deltaTime;

        int lane = (int)(introTouchWaveTime * 8.0f);

        if (introTouchWaveCount > lane)
        {
            return;
        }

        int i = lane % TheGame.Lanes;
        tapBarScript.SetHighlightOn(i, 0.15f);

        introTouchWaveCount++;

        if (introTouchWaveCount == TheGame.Lanes)
        {
            introTouchWaveDone = true;
        }
    }

    bool lastKeyDisappeared;
    bool everythingFinished;

    /// <summary>
    /// Three phases run one per frame: submit the score once, then offer a random reward once
    /// (skipped for rank F), then fade out. Each phase waits on a flag that its async callbacks
    /// set.
    /// </summary>
    private void UpdateFinishGame()
    {
        // Leaves the world-space mode set in Awake so the result dialogs render on the
        // screen-space camera.
        gamePlayCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        gamePlayCanvas.renderMode = RenderMode.ScreenSpaceCamera;

        if (finishSubmitScoreProcess == false)
        {
            if (autoFirstSubmitScore == false)
            {
                autoFirstSubmitScore = true;
                this.SubmitScore();
            }
        }
        else if (finishRandomRewardProcess == false)
        {
            if (autoFirstRandomReward == false)
            {
                if (hitEval.record.GetRank(TheGame.IsThapsterMode) == Rank.F)
                {
                    finishRandomRewardProcess = true;
                    return;
                }

                autoFirstRandomReward = true;
                this.RandomReward();
            }
        }
        else
        {
            // Setting everythingFinished stops Update's play block, so the fade starts once; it
            // also makes EndGame skip stopping the sequence.
            everythingFinished = true;

            ScreenFader.FadeIn(3.0f, () =>
            {
                // A dead player goes back to song select; otherwise the hit record and hack flag
                // are handed through static fields to the summary screens before loading
                // LevelSummaryScreen.
                if(isDead)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(
                    typeof(SongSelectScreen).Name);
                }
                else
                {
                    LevelSummaryScreen.isSuspectedHack = hitEval.IsSuspectedHack;
                    LevelSummaryScreen.cross_record = hitEval.record;
                    PostGameDialog_uGUI.cross_record = hitEval.record;
                    UnityEngine.SceneManagement.SceneManager.LoadScene(
                    typeof(LevelSummaryScreen).Name);
                }
            });
        }
    }


    /// <summary>
    /// Called through DoGamePause from Update once trial time runs out.
    /// </summary>
    private void ShowTrialDialog()
    {
        TrialEndDialog dialog = Instantiate(trialEnd_prefab);
    }

    #endregion

    #region Game Option
    /// <summary>
    /// Changes the speed multiplier; the change is shown through SpeedChanged.
    /// </summary>
    public void SpeedUp()
    {
        gameVis.speedMultiplier.SpeedUp();
    }

    public void SpeedDown()
    {
        gameVis.speedMultiplier.SpeedDown();
    }

    /// <summary>
    /// Formats with "0.0#", so 1.25 shows "x 1.25" and 2 shows "x 2.0". When a speed item has fixed
    /// the speed, both buttons are hidden.
    /// </summary>
    private void SpeedChanged(float oldSpeed, float newSpeed, bool isFixed)
    {
        multiplier.text = "x " + newSpeed.ToString("0.0#");
        multiplierUpButton.SetActive(isFixed == false);
        multiplierDownButton.SetActive(isFixed == false);
    }

    
    /// <summary>
    /// Parents the option dialog to the front UI panel with zeroed position and unit scale; on
    /// close it runs the caller's action first, then starts the resume countdown.
    /// </summary>
    public void ShowInGameOptions(Action closing = null)
    {
        InGameOption dialog = Instantiate(ingameOptions_Prefab);
        dialog.transform.parent = frontUiPanel.transform;
        dialog.transform.localPosition = Vector3.zero;
        dialog.transform.localScale = Vector3.one;
        dialog.SetOnCloseAction(() =>
        {
            if (null != closing)
            {
                closing();
            }
            gameVis.DoCountDown(false);
        });
    }

    private void ShowPauseMenu()
    {
        pauseMenu.Show();
    }

    /// <summary>
    /// Returns only when already paused with no countdown running; a running countdown means a
    /// resume is pending, so it is cancelled and the timer paused again. Used when video streaming
    /// reports an error.
    /// </summary>
    public void TryPause()
    {
        if (timer.isPausing && gameVis.IsCountingDown == false)
        {
            return;
        }

        gameVis.CancelCountDown();
        timer.Pause();
        autoScreenshot.Pause();
    }

    /// <summary>
    /// Like TryPause, but also goes on once the last key has vanished immediately, and then runs
    /// the given action, such as showing the pause menu or the trial dialog.
    /// </summary>
    private void DoGamePause(Action action)
    {
        // Do nothing if pausing by external factor
        if (gameVis.LastKeyDisappearedImmediate == false
            && timer.isPausing
            && gameVis.IsCountingDown == false)
        {
            return;
        }

        gameVis.CancelCountDown();
        timer.Pause();
        autoScreenshot.Pause();

        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Back-button and pause-button entry; ignored once the last key has disappeared so the finish
    /// steps are not interrupted.
    /// </summary>
    public void Pause()
    {
        if (gameVis.LastKeyDisappearedImmediate)
        {
            return;
        }

        DoGamePause(ShowPauseMenu);
    }

    private void PauseOnStart()
    {
        timer.Pause();
    }
    #endregion

    #region Submit Score
    /// <summary>
    /// First step of the finish. Hides in-game controls, then: offline marks submission done at
    /// once; a dead player fades the cameras and is done without uploading; otherwise the score is
    /// uploaded. On success the trophy, EXP and post-game dialogs show, and closing the latter sets
    /// both finish flags so UpdateFinishGame skips the random reward step. On failure it fades back
    /// to song select.
    /// </summary>
    public void SubmitScore()
    {
        useItemButtonRoot.Hide();
        usePotionButtonRoot.Hide();
        multiplier.gameObject.SetActive(false);
        multiplierUpButton.SetActive(false);
        multiplierDownButton.SetActive(false);
        gameVis.DisableCountDown();

        if (ApplicationHelper.ShouldContactServer == false)
        {
            if (resendScore != null)
            {
                resendScore.SetActive(false);
            }

            finishSubmitScoreProcess = true;
            return;
        }

        if (isDead)
        {
            cameraScript.FadeOut(false);
            notesCameraScript.FadeOut(false);
            finishSubmitScoreProcess = true;
            return;
        }
        GamePlayScreenScoreSubmit submitTrigger = new GamePlayScreenScoreSubmit();
        submitTrigger.SubmitScore(hitEval, (r) =>
        {
            if (resendScore != null)
            {
                resendScore.SetActive(false);
            }

            endTrophy.Show(hitEval, () =>
            {
                cameraScript.FadeOut(false);
                notesCameraScript.FadeOut(false);
                expTcUIroot.SetActive(true);
                expTcUI.Set(r);

                CheckUnlockSong();
                PostGameDialog.Show(r, hitEval, () => { finishRandomRewardProcess = true; ExpNextButton(); }); // its reward row is the song's spin

                // Rank F gets the "done" reward icon and text; any other rank gets the get-reward
                // ones.
                if (hitEval.record.GetRank(TheGame.IsThapsterMode) == Rank.F)
                {
                    expTcGetRewardIcon.spriteName = "ic_dif_4";
                    expTcGetRewardLabel.text = Locale.Strings.RandomReward_done;
                }
                else
                {
                    expTcGetRewardIcon.spriteName = "ic_song_free2";
                    expTcGetRewardLabel.text = Locale.Strings.GamePlayScreen_getReward;
                }
            });
        }, () =>
        {
            if (resendScore != null)
            {
                resendScore.SetActive(true);
            }

            ScreenFader.FadeIn(2.0f, () =>
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(
                    typeof(SongSelectScreen).Name);
            });
        });
    }

    /// <summary>
    /// Compares the level from Start with the level after submission so level-ups from this play
    /// can unlock songs for the current lane and difficulty.
    /// </summary>
    private void CheckUnlockSong()
    {
        int nowLevel = AccountPortal.CurrentAccountLevel;
        ProductLocker.CheckUnlockedByLevelUp(beforeLevel, nowLevel, TheGame.Lane, TheGame.Difficulty);
    }

    /// <summary>
    /// Ends the submission step and hides the EXP panel; a second call does nothing once the flag
    /// is set.
    /// </summary>
    public void ExpNextButton()
    {
        if (finishSubmitScoreProcess == true)
        {
            return;
        }

        expTcUIroot.SetActive(false);
        finishSubmitScoreProcess = true;
    }

    /// <summary>
    /// Second finish step. Offline it completes at once; otherwise the uGUI camera is turned on and
    /// the flag is set when the reward view closes.
    /// </summary>
    public void RandomReward()
    {
        if (ApplicationHelper.ShouldContactServer == false)
        {
            finishRandomRewardProcess = true;
            return;
        }
        if (uGUIcamera != null)
        {
            uGUIcamera.gameObject.SetActive(true);
        }

        GamePlayScreenRandomReward_New randomRewardTrigger = new GamePlayScreenRandomReward_New();
        randomRewardTrigger.Show(() =>
        {
            finishRandomRewardProcess = true;
        });
    }
    #endregion

    bool useKeyButtonV2;
    bool youtubeMode;
    private Camera uGUIcamera;
    private DerpBool istrial;
    private bool youtubeReady;
    /// <summary>
    /// True from Start while the first break is skippable; cleared by skipping or by reaching
    /// youtubeSkipCancelAudioTime.
    /// </summary>
    private bool youtubeSkippablePeriod;
    private bool youtubeSkipButtonShown;
    private bool youtubeSkipped;
    /// <summary>
    /// Audio time after which the skip button is removed, set in Start.
    /// </summary>
    private float youtubeSkipCancelAudioTime;
    /// <summary>
    /// Frame time summed before the unload request in UpdateStartGame.
    /// </summary>
    private float time;
    private bool started;
    /// <summary>
    /// Null until the unload is requested and again after start-up, which is how UpdateStartGame
    /// tells its two stages apart.
    /// </summary>
    private AsyncOperation asyncUnload;
    private GameObject resendScore;
    private bool finishSubmitScoreProcess;
    private bool autoFirstSubmitScore;
    private bool finishRandomRewardProcess;
    private bool autoFirstRandomReward;

    /// <summary>
    /// Instantiates the halo prefab as a static object on layer 8 under gameVis, with its material
    /// cleared, shadows off, a fixed local scale of (2,2,1) and the given world position and
    /// rotation.
    /// </summary>
    private GameObject CreateStar(Vector3 pos, Vector3 scale, Vector3 rotation)
    {
        GameObject star = Instantiate(halo1_Prefab);
        Renderer renderer = star.GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.material = null;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }
        star.layer = 8;
        star.transform.parent = gameVis.transform;
        star.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        star.transform.position = pos;
        star.transform.eulerAngles = rotation;
        star.isStatic = true;
        
        return star;
    }

    /// <summary>
    /// Places two stars per step at evenly spaced angles around the lanes: one pushed left by 5
    /// plus 1..10 units, one pushed right by lanes+4 plus 1..10. Example with 12 steps: i=3 is
    /// angle 90° with x rotation -90+210=120. All stars share one material, the prefab's first
    /// shared material when it has a MeshRenderer, else a new one from starShader.
    /// </summary>
    private void CreateStars(int steps)
    {
        Material mat = new Material(starShader);
        if (halo1_Prefab.GetComponent<MeshRenderer>())
        {
            mat = halo1_Prefab.GetComponent<MeshRenderer>().sharedMaterials[0];
        }
        for (int i = 0; i < steps; i++)
        {
            float starSizeFloat = UnityEngine.Random.Range(1f, 5f);
            float starSizeFloat2 = UnityEngine.Random.Range(1f, 5f);
            Vector3 starSize = new Vector3(starSizeFloat, starSizeFloat, starSizeFloat);
            Vector3 starSize2 = new Vector3(starSizeFloat2, starSizeFloat2, starSizeFloat2);
            Vector3 pos = LaneMath.GetKeyPosByAngle(0f, i * (360f / steps), UnityEngine.Random.Range(-3f, 10f));
            Vector3 pos2 = LaneMath.GetKeyPosByAngle(0f, i * (360f / steps), UnityEngine.Random.Range(-3f, 10f));
            pos.x -= 5.0f;
            pos.x -= UnityEngine.Random.Range(1f, 10f);
            pos2.x += (TheGame.Lanes + 4);
            pos2.x += UnityEngine.Random.Range(1f, 10f);
            Vector3 rotation = new Vector3(i * -(360f / steps) + 210, 0f, 0f);
            Vector3 rotation2 = new Vector3(i * -(360f / steps) + 210, 0f, 0f);
            GameObject star = CreateStar(pos, starSize, rotation);
            GameObject star2 = CreateStar(pos2, starSize, rotation2);
            Renderer starRenderer = star.GetComponent<Renderer>();
            Renderer starRenderer2 = star2.GetComponent<Renderer>();
            
            if (starRenderer != null)
            {
                starRenderer.sharedMaterial = mat;
            }

            if (starRenderer2 != null)
            {
                starRenderer2.sharedMaterial = mat;
            }
        }
    }

    #region Click SFX
    /// <summary>
    /// Button sound hooks for the UI.
    /// </summary>
    public void PlayClickButtonSFX()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
    }

    public void PlayClickCloseSFX()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
    }

    public void PlayClickSliderSFX()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonTab);
    }
    #endregion

    #region Powerup
    public InGameUsePotionButton usePotionButtonRoot;
    public InGameUseItemsButton_New useItemButtonRoot;
    public TweenPosition animateTriggeredItems;
    public Image triggeredItem1;
    public Image triggeredItem2;
    public InGameDeadUI deadUI;
    public UILabel selectedEffectorLabel;

    /// <summary>
    /// Created only in IsThapsterMode from the item's buy conversion; null when no such conversion
    /// exists.
    /// </summary>
    Potion potion;
    Revive revive;
    MaxHP maxhp;

    /// <summary>
    /// Built in SetupSelectedPreGameItems and shared with hitEval and gameVis; stays null when no
    /// triggerable item was chosen, which PostInitPowerUpUI uses to hide the item button for good.
    /// </summary>
    AutoTriggerPowerUpGroup autoTriggers;

    private void InitPowerUpUI()
    {
        selectedEffectorLabel.gameObject.SetActive(false);
        triggeredItem1.enabled = false;
        triggeredItem2.enabled = false;
        usePotionButtonRoot.Hide();
        useItemButtonRoot.Hide();
        deadUI.Hide();
    }

    /// <summary>
    /// Runs once item setup ends. With auto triggers the item button is shown and each trigger
    /// flashes its icon: a chain effect shows two icons at x -30 and 30, otherwise one centred
    /// icon, using sprite "conversion_" + key + "-10". Restarting the tween replays the flash, and
    /// its end hides both icons.
    /// </summary>
    private void PostInitPowerUpUI()
    {
        if (autoTriggers != null)
        {
            useItemButtonRoot.Set(this, autoTriggers);
            useItemButtonRoot.Show();
            animateTriggeredItems.onFinished += t =>
            {
                triggeredItem1.enabled = false;
                triggeredItem2.enabled = false;
            };

            autoTriggers.Triggered += (powerUp, original, transformed, isChainEffect) =>
            {
                if (isChainEffect)
                {
                    triggeredItem2.enabled = true;
                    triggeredItem1.transform.localPosition = new Vector3(-30f, 8f, 0f);
                    triggeredItem2.transform.localPosition = new Vector3(30f, 8f, 0f);
                    triggeredItem2.sprite = GlobalManager.instance.GetSpriteManager().GetSprite("conversion_" + powerUp.ConversionKey + "-10");
                }
                else
                {
                    triggeredItem1.enabled = true;
                    triggeredItem2.enabled = false;
                    triggeredItem1.transform.localPosition = new Vector3(0f, 8f, 0f);
                    triggeredItem1.sprite = GlobalManager.instance.GetSpriteManager().GetSprite("conversion_" + powerUp.ConversionKey + "-10");
                }

                UIHelper.ResetTween(animateTriggeredItems);
            };
        }
        else
        {
            useItemButtonRoot.HidePermanent();
        }
    }

    /// <summary>
    /// The level editor skips items. In IsThapsterMode potion and revive components are created for
    /// the potion button and death UI. With no chosen and no free items setup completes at once;
    /// otherwise ExchangeAndUseItems finishes it, possibly later from a server callback.
    /// </summary>
    private void InitializePowerUps()
    {
        if (LevelEditorGlobal.IsInLevelEditor)
        {
            powerUpInitializationStarted = true;
            powerUpInitialized = true;
            return;
        }

        // For thapster only
        if (TheGame.IsThapsterMode == true)
        {
            potion = CreateItemComponentFromFirstMatch(
                PowerUpTypeFactory.GetComponentType(ConversionKey.Potion),
                ConversionKey.Potion.ToString(),
                null
                ) as Potion;

            revive = CreateItemComponentFromFirstMatch(
                PowerUpTypeFactory.GetComponentType(ConversionKey.Revive),
                ConversionKey.Revive.ToString(),
                null
                ) as Revive;

            usePotionButtonRoot.Set(this, potion);
            deadUI.Set(revive, this);
        }

        if (parameters.useItems == null || parameters.useItems.Length == 0)
        {
            if (parameters.freeItems == null || parameters.freeItems.Length == 0)
            {
                powerUpInitializationStarted = true;
                powerUpInitialized = true;
                PostInitPowerUpUI();
                return;
            }
        }

        powerUpInitializationStarted = true;
        ExchangeAndUseItems(parameters.useItems, parameters.freeItems, forAutoUseOnGameStartOnly: true);
    }


    /// <summary>
    /// Adds the component, gives a power-up its buy conversion, and sets an auto-trigger's maximum
    /// from the conversion output's trigger count when it has one.
    /// </summary>
    private object CreateItemComponent(Type itemType, Conversion buyConversion)
    {
        Component result = gameObject.AddComponent(itemType);
        if (result is PowerUp)
        {
            (result as PowerUp).buyConversion = buyConversion;
        }

        if (result is AutoTriggerPowerUp && buyConversion.Output.triggers.HasValue)
        {
            (result as AutoTriggerPowerUp).InitializeMaxTrigger(buyConversion.Output.triggers.Value);
        }

        return result;
    }

    /// <summary>
    /// Looks up the in-game buy conversion by item name; when none exists no component is added and
    /// null is returned, so callers' casts also give null.
    /// </summary>
    private object CreateItemComponentFromFirstMatch(
        Type itemType,
        string itemFullName,
        int? triggers)
    {
        Conversion itemBuyConversion;
        object result;

        if (ConversionsTable.Instance.TryGetInGameItemBuyConversion(itemFullName, out itemBuyConversion))
        {
            result = gameObject.AddComponent(itemType);

            if (result is PowerUp)
            {
                (result as PowerUp).buyConversion = itemBuyConversion;
            }

            if (result is AutoTriggerPowerUp && triggers.HasValue)
            {
                (result as AutoTriggerPowerUp).InitializeMaxTrigger(triggers.Value);
            }
        }
        else
        {
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Merges chosen then free items for setup, but builds purchases only from chosen, non-skin
    /// items. An auto-use item adds its use conversion, plus its buy conversion when the amount is
    /// 0 or it is permanent; other items add a buy conversion only when the amount is 0. Example: a
    /// non-permanent auto-use item with amount 2 adds only the use conversion.
    /// </summary>
    private void ExchangeAndUseItems(PreGameItemMeta[] selectedPreGameItems,
                                     PreGameItemMeta[] freePreGameItems,
                                     bool forAutoUseOnGameStartOnly)
    {
        if (selectedPreGameItems == null)
        {
            selectedPreGameItems = new PreGameItemMeta[0];
        }

        if (freePreGameItems == null)
        {
            freePreGameItems = new PreGameItemMeta[0];
        }

        PreGameItemMeta[] merge = new PreGameItemMeta[selectedPreGameItems.Length + freePreGameItems.Length];

        Array.Copy(selectedPreGameItems, merge, selectedPreGameItems.Length);
        Array.Copy(freePreGameItems, 0, merge, selectedPreGameItems.Length, freePreGameItems.Length);

        List<Conversion> buyConversions = new List<Conversion>();

        foreach (PreGameItemMeta item in selectedPreGameItems)
        {
            if (item.IsSkin)
            {
                continue;
            }

            if (forAutoUseOnGameStartOnly && item.autoUseOnGameStart == true)
            {
                if (item.CurrentAmount == 0
                    || (item.CurrentAmount > 0 && item.buyConversion.IsPermanent))
                {
                    buyConversions.Add(item.buyConversion);
                }

                buyConversions.Add(item.buyConversion.GenerateUseOutputConversion());
                continue;
            }

            if (item.CurrentAmount == 0)
            {
                buyConversions.Add(item.buyConversion);
                continue;
            }
        }

        // Nothing to buy, so items are applied at once.
        if (buyConversions.Count == 0)
        {
            SetupSelectedPreGameItems(merge);
            PostInitPowerUpUI();
            powerUpInitialized = true;
        }
        else
        {
            Conversion[] buyConversionsArray = buyConversions.ToArray();

            CurrencyExchange.Exchange(r =>
                {
                    // A failed exchange applies no items, but the UI is finished and
                    // powerUpInitialized still set, so UpdateStartGame can start the game.
                    if (r.ok == true)
                    {
                        SetupSelectedPreGameItems(merge);
                    }

                    PostInitPowerUpUI();
                    powerUpInitialized = true;
                },
                CurrencyExchange.GenerateTags(
                    CurrencyExchange.ExchangeLocation.PreGame,
                    TheGame.GamePlayMode,
                    TheGame.Difficulty
                ),
                buyConversionsArray);
        }
    }

    bool powerUpInitializationStarted;
    bool powerUpInitialized;

    /// <summary>
    /// A first pass detects Sudden and Hidden together, shown as one "Dark" entry. The second pass
    /// applies each item (MaxHP, fixed speed, mirror, sudden or hidden on the notes camera) and
    /// joins effector names with " / ", appending "Dark" last. Example: Mirror, Sudden, Hidden
    /// gives Mirror's display name followed by " / Dark".
    /// </summary>
    private void SetupSelectedPreGameItems(PreGameItemMeta[] selectedPreGameItems)
    {
        string selectedEffectorString = null;

        List<int> autoTriggerItemIndexes = new List<int>();

        bool hasSuddenEffector = false;
        bool hasHiddenEffector = false;
        for (int i = 0; i < selectedPreGameItems.Length; i++)
        {
            if (selectedPreGameItems[i].itemType == ConversionKey.Sudden)
            {
                hasSuddenEffector = true;
            }
            else if (selectedPreGameItems[i].itemType == ConversionKey.Hidden)
            {
                hasHiddenEffector = true;
            }
        }
        bool hasDarkEffector = hasSuddenEffector && hasHiddenEffector;
        for (int i = 0; i < selectedPreGameItems.Length; i++)
        {
            if (selectedPreGameItems[i].itemConversion.IsTriggerableCurrency
                && selectedPreGameItems[i].itemConversion.triggers.HasValue)
            {
                autoTriggerItemIndexes.Add(i);
            }

            if (selectedPreGameItems[i].autoUseOnGameStart
                && selectedPreGameItems[i].itemType == ConversionKey.MaxHP)
            {
                hitEval.hpEval.UseMaxHP();
            }

            float speedEffectValue;
            if (CurrencyHelper.IsSpeedMultiplier(selectedPreGameItems[i].itemType)
                && CurrencyHelper.ParseSpeedMultiplier(selectedPreGameItems[i].itemType, out speedEffectValue))
            {
                gameVis.speedMultiplier.FixSpeed(speedEffectValue);
            }

            if (selectedPreGameItems[i].itemType == ConversionKey.Mirror)
            {
                gameVis.ToggleMirror();
            }
            else if (selectedPreGameItems[i].itemType == ConversionKey.Sudden)
            {
                notesCameraScript.AppendSuddenEffector();
            }
            else if (selectedPreGameItems[i].itemType == ConversionKey.Hidden)
            {
                notesCameraScript.AppendHiddenEffector();
            }

            if (CurrencyHelper.IsEffector(selectedPreGameItems[i].itemType))
            {
                if (hasDarkEffector && (selectedPreGameItems[i].itemType == ConversionKey.Sudden
                                        || selectedPreGameItems[i].itemType == ConversionKey.Hidden))
                {
                    continue;
                }

                if (string.IsNullOrEmpty(selectedEffectorString) == false)
                {
                    selectedEffectorString += " / ";
                }

                selectedEffectorString += CurrencyHelper.GetDisplayName(selectedPreGameItems[i].itemType, true, false);
            }
        }

        if (hasDarkEffector)
        {
            if (string.IsNullOrEmpty(selectedEffectorString) == false)
            {
                selectedEffectorString += " / ";
            }

            selectedEffectorString += "Dark";
        }

        selectedEffectorLabel.gameObject.SetActive(true);
        selectedEffectorLabel.text = selectedEffectorString;

        // Only triggerable items with a trigger count become components; unknown types and
        // non-auto-trigger components are skipped. Each one auto-fires only if its item was marked
        // for use on game start.
        if (autoTriggerItemIndexes.Count > 0)
        {
            var triggerList = new List<AutoTriggerPowerUp>();
            foreach (int itemIndex in autoTriggerItemIndexes)
            {
                Type type = PowerUpTypeFactory.GetComponentType(selectedPreGameItems[itemIndex].itemType);
                if (type == null)
                {
                    continue;
                }

                AutoTriggerPowerUp c = CreateItemComponent(type, selectedPreGameItems[itemIndex].buyConversion) as AutoTriggerPowerUp;
                if (c != null)
                {
                    c.AutoTriggerEnabled = (bool)(selectedPreGameItems[itemIndex].autoUseOnGameStart);
                    triggerList.Add(c);
                }
            }

            autoTriggers = new AutoTriggerPowerUpGroup(triggerList);

            hitEval.autoTriggers = autoTriggers;
            gameVis.autoTriggers = autoTriggers;
        }
    }
    #endregion
}
