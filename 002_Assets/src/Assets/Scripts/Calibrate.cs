/*
 * Holds the player's touch and audio timing offsets in seconds, persisted in PlayerPrefSettings.
 * It also decides whether to suggest calibration once. Initialize must run before any getter,
 * since the getters read only the static fields it loads. Normal setters write through to
 * preferences, while the Temp variants change only the in-memory value. The Normalized variants
 * map each offset onto a 0–1 slider scale.
 */
using System;

public static class Calibrate
{
    private static Boolean calibrateSuggestedThisSession = false;
    private const string wasCalibratedKey = "WasCalibrated";
    private const string calibrationSuggestedKey = "CalibrationSuggested";

    /// <summary>
    /// The suggestion is skipped in four cases: it was already shown this session; it was ever
    /// shown before; the player has calibrated; or no play has started this session. Otherwise both
    /// flags are set before the dialog is shown, so it appears at most once. noCalibrate runs after
    /// OK, or at once when skipped.
    /// </summary>
    public static void TrySuggestCalibrate(Action noCalibrate)
    {
        if (Calibrate.calibrateSuggestedThisSession || Calibrate.CalibrationSuggested || Calibrate.WasCalibrated || TheGame.SessionStartPlayCount == 0)
        {
            if (noCalibrate != null) noCalibrate();
            return;
        }
        Calibrate.calibrateSuggestedThisSession = true;
        Calibrate.CalibrationSuggested = true;
        MsgBox.OK(Locale.Strings.touchScreen, Locale.Strings.calibrateRecommend2, delegate() { if (noCalibrate != null) noCalibrate(); }, false);
    }

    private static Boolean _wasCalibrated;
    private static Boolean _calibrationSuggested;

    public static void Initialize()
    {
        Calibrate._wasCalibrated = PlayerPrefSettings.WrapGetBool(Calibrate.wasCalibratedKey);
        Calibrate._calibrationSuggested = PlayerPrefSettings.WrapGetBool(Calibrate.calibrationSuggestedKey);
        Calibrate._touchDelay = PlayerPrefSettings.GetFloat(Calibrate.touchDelayKey);
        Calibrate._audioDelay = PlayerPrefSettings.GetFloat(Calibrate.audioDelayKey);
    }

    public static Boolean WasCalibrated
    {
        get { return Calibrate._wasCalibrated; }
        set { Calibrate._wasCalibrated = value; PlayerPrefSettings.WrapSetBool(Calibrate.wasCalibratedKey, Calibrate._wasCalibrated); }
    }

    public static Boolean CalibrationSuggested
    {
        get { return Calibrate._calibrationSuggested; }
        set { Calibrate._calibrationSuggested = value; PlayerPrefSettings.WrapSetBool(Calibrate.calibrationSuggestedKey, Calibrate._calibrationSuggested); }
    }

    /// <summary>
    /// Goes through the persisting setters, so the zero offsets are saved as well.
    /// </summary>
    public static void Reset()
    {
        Calibrate.AudioDelay = 0f;
        Calibrate.TouchDelay = 0f;
    }

    #region Touch
    private const string touchDelayKey = "TouchDelaySecond";
    private static float _touchDelay;

    /// <summary>
    /// Maximum touch delay in milliseconds, i.e. 0.3 seconds.
    /// </summary>
    public const Int32 MAX_TOUCH_DELAY = 300;

    public static float TouchDelay
    {
        get { return Calibrate._touchDelay; }
        set { Calibrate._touchDelay = value; PlayerPrefSettings.SetFloat(Calibrate.touchDelayKey, Calibrate._touchDelay); }
    }

    public static float NormalizedTouchDelay
    {
        // Delay in seconds divided by 0.3. Example: 0.15 s gives 0.5, and a slider value of 1 sets
        // 0.3 s.
        get { return TouchDelay/((float)MAX_TOUCH_DELAY/1000); }
        set { TouchDelay = value * ((float)MAX_TOUCH_DELAY / 1000); }
    }

    /// <summary>
    /// Changes the delay without saving it. A later Initialize restores the saved value unless a
    /// persisting setter runs first.
    /// </summary>
    public static float TouchDelayTemp
    {
        get { return Calibrate._touchDelay; }
        set { Calibrate._touchDelay = value; }
    }
    
    public static float NormalizedTouchDelayTemp
    {
        get { return TouchDelayTemp / ((float)MAX_TOUCH_DELAY / 1000); }
        set { TouchDelayTemp = value * ((float)MAX_TOUCH_DELAY / 1000); }
    }

    #endregion

    #region Sound


    private const string audioDelayKey = "AudioDelaySecond";
    private static float _audioDelay;

    public const Int32 MIN_AUDIO_DELAY = -300;
    public const Int32 MAX_AUDIO_DELAY = 300;
    /// <summary>
    /// Span of the audio offset in milliseconds: 600, from −300 to +300.
    /// </summary>
    public const Int32 RANGE_AUDIO_DELAY = MAX_AUDIO_DELAY - MIN_AUDIO_DELAY;
    public static float AudioDelay
    {
        get { return Calibrate._audioDelay; }
        set { Calibrate._audioDelay = value; PlayerPrefSettings.SetFloat(Calibrate.audioDelayKey, Calibrate._audioDelay); }
    }

    public static float NormalizedAudioDelay
    {
        // Maps −0.3..+0.3 s onto 0..1. Example: 0 s gives (0 + 300) / 600 = 0.5. Setting 0.25
        // gives (−300 + 150) / 1000 = −0.15 s.
        get { return ((AudioDelay * 1000) - MIN_AUDIO_DELAY) / RANGE_AUDIO_DELAY; }
        set { AudioDelay = (MIN_AUDIO_DELAY + (RANGE_AUDIO_DELAY * value)) / 1000; }
    }

    /// <summary>
    /// In-memory only, like TouchDelayTemp.
    /// </summary>
    public static float AudioDelayTemp
    {
        get { return Calibrate._audioDelay; }
        set { Calibrate._audioDelay = value; }
    }

    public static float NormalizedAudioDelayTemp
    {
        get { return ((AudioDelayTemp * 1000) - MIN_AUDIO_DELAY) / RANGE_AUDIO_DELAY; }
        set { AudioDelayTemp = (MIN_AUDIO_DELAY + (RANGE_AUDIO_DELAY * value)) / 1000; }
    }
    #endregion

    #region Game
    public static float SystemDelayPeriodMultiplier(Boolean isYoutubeVideo)
    {
        return 0.5f;
    }
    #endregion
}
