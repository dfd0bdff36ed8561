// The player's options, kept in PlayerPrefSettings and read once at start (Initialize).
public static class Options
{
    /// <summary>
    /// PlayerPrefSettings keys; renaming one leaves values saved under the old key unread, so that
    /// option falls back to its default.
    /// </summary>
    const string UseDefaultThemeKey = "Options_UseDefaultTheme";
    const string LowGraphicsKey = "Options_LowGraphics";
    const string AudioEffectKey = "Options_AudioEffect";
    const string NonWifiAlertKey = "Options_NonWifiAlert";
    const string LaneTransparencyKey = "Options_LaneTransparency";
    const string PreferredYoutubeQualityKey = "Options_PreferredYoutubeQuality";
    const string PreferredLaneKey = "Options_PreferredLane";
    const string PreferredDifficultyKey = "Options_PreferredDifficulty";
    const string PreferredGameModeKey = "Options_PreferredGameMode";

    /// <summary>
    /// Cached copies: the getters read these, and each setter updates its copy and writes it
    /// through at once, even when the value is unchanged.
    /// </summary>
    static bool useDefaultTheme;
    static bool lowGraphics;
    static bool audioEffect;
    /// <summary>
    /// nonWifiAlert, laneTransparency and preferredYoutubeQuality start at the same defaults
    /// Initialize passes, so reads made before Initialize match a fresh install.
    /// </summary>
    static bool nonWifiAlert = true;
    static float laneTransparency = 1f;
    static string preferredYoutubeQuality = "360p";
    static Lane preferredLane;
    static Difficulty preferredDifficulty;
    static TheGameMode preferredGameMode;

    public static void Initialize()
    {
        // Bools go through the Wrap helpers and the other types through the plain typed getters,
        // and each setter below uses the matching writer for its key.
        useDefaultTheme = PlayerPrefSettings.WrapGetBool(UseDefaultThemeKey, false);
        lowGraphics = PlayerPrefSettings.WrapGetBool(LowGraphicsKey, false);
        audioEffect = PlayerPrefSettings.WrapGetBool(AudioEffectKey, false);
        nonWifiAlert = PlayerPrefSettings.WrapGetBool(NonWifiAlertKey, true);
        laneTransparency = PlayerPrefSettings.GetFloat(LaneTransparencyKey, 1f);
        preferredYoutubeQuality = PlayerPrefSettings.GetString(PreferredYoutubeQualityKey, "360p");
        // Stored ints are cast back unchecked, so a number with no enum member comes through as
        // that raw value; 0 (None) is the default.
        preferredLane = (Lane)PlayerPrefSettings.GetInt(PreferredLaneKey, (int)Lane.None);
        preferredDifficulty = (Difficulty)PlayerPrefSettings.GetInt(PreferredDifficultyKey, (int)Difficulty.None);
        preferredGameMode = (TheGameMode)PlayerPrefSettings.GetInt(PreferredGameModeKey, (int)TheGameMode.None);
    }

    public static bool UseDefaultTheme
    {
        get { return useDefaultTheme; }
        set { useDefaultTheme = value; PlayerPrefSettings.WrapSetBool(UseDefaultThemeKey, value); }
    }

    public static bool LowGraphics
    {
        get { return lowGraphics; }
        set { lowGraphics = value; PlayerPrefSettings.WrapSetBool(LowGraphicsKey, value); }
    }

    public static bool AudioEffect
    {
        get { return audioEffect; }
        set { audioEffect = value; PlayerPrefSettings.WrapSetBool(AudioEffectKey, value); }
    }

    public static bool NonWifiAlert
    {
        get { return nonWifiAlert; }
        set { nonWifiAlert = value; PlayerPrefSettings.WrapSetBool(NonWifiAlertKey, value); }
    }

    public static float LaneTransparency
    {
        get { return laneTransparency; }
        // No clamping: any float is kept and saved as given.
        set { laneTransparency = value; PlayerPrefSettings.SetFloat(LaneTransparencyKey, value); }
    }

    public static string PreferredYoutubeQuality
    {
        get { return preferredYoutubeQuality; }
        set { preferredYoutubeQuality = value; PlayerPrefSettings.SetString(PreferredYoutubeQualityKey, value); }
    }

    public static Lane PreferredLane
    {
        get { return preferredLane; }
        // Saved as the enum's number, so reordering the members of Lane, Difficulty or TheGameMode
        // would remap saved choices.
        set { preferredLane = value; PlayerPrefSettings.SetInt(PreferredLaneKey, (int)value); }
    }

    public static Difficulty PreferredDifficulty
    {
        get { return preferredDifficulty; }
        set { preferredDifficulty = value; PlayerPrefSettings.SetInt(PreferredDifficultyKey, (int)value); }
    }

    public static TheGameMode PreferredGameMode
    {
        get { return preferredGameMode; }
        set { preferredGameMode = value; PlayerPrefSettings.SetInt(PreferredGameModeKey, (int)value); }
    }
}
