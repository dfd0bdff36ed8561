/*
 * Converts between lane modes, lane counts and the "<n>key" mode strings. It gives each difficulty
 * a localized name and a colour tag, and composes the string keys for graphic, audio, sequence and
 * level bundle files. Each of the three difficulties pairs with a default lane: easy with 3,
 * medium with 4 and hard with 5. Unrecognised values map to Lane.None, 0, null or a fallback
 * string.
 */
using UnityEngine;

public static class GameModeKeys {

    public const string File_Graphic_Prefix = "file_graphic_";
    public const string File_Audio_Prefix = "file_audio_";
    public const string File_Sequence_Prefix = "file_sequence_";
    public const string File_LevelBundle_Prefix = "file_levelbundle_";


    public static string GetLevelName(Difficulty difficulty)
    {
        if (difficulty == Difficulty.easy)
            return Locale.Strings.HomeScreen_basic;
        if (difficulty == Difficulty.medium)
            return Locale.Strings.HomeScreen_normal;
        if (difficulty == Difficulty.hard)
            return Locale.Strings.HomeScreen_expert;
        return null;
    }

    public static string GetLevelName(Lane mode, Difficulty difficulty)
    {
        // Only the default pairs get a name; for example, 4 lanes with easy returns null.
        if (mode == Lane.lane3 && difficulty == Difficulty.easy)
            return Locale.Strings.HomeScreen_basic;
        if (mode == Lane.lane4 && difficulty == Difficulty.medium)
            return Locale.Strings.HomeScreen_normal;
        if (mode == Lane.lane5 && difficulty == Difficulty.hard)
            return Locale.Strings.HomeScreen_expert;
        return null;
    }

    public static Lane GetDefaultLane(Difficulty difficulty)
    {
        if (difficulty == Difficulty.easy)
            return Lane.lane3;
        if (difficulty == Difficulty.medium)
            return Lane.lane4;
        if (difficulty == Difficulty.hard)
            return Lane.lane5;
        return Lane.None;
    }

    public static string GetDifficultyColor(Difficulty difficulty)
    {
        // Colours are bracketed six-digit hex tags, with [ffffff] as the fallback for any other
        // difficulty.
        if (difficulty == Difficulty.easy)
            return "[7dcd2f]";
        if (difficulty == Difficulty.medium)
            return "[f2d025]";
        if (difficulty == Difficulty.hard)
            return "[ff7847]";
        return "[ffffff]";
    }

    public static string GetModeDiffcultyString(int lines, Difficulty difficulty)
    {
        // The difficulty's member name follows the mode string: 4 and medium give 4key_medium.
        return GetModeString(lines) + "_" + difficulty.ToString();
    }
    public static string GetModeDiffcultyString(Lane lines, Difficulty difficulty)
    {
        return GetModeString(lines) + "_" + difficulty.ToString();
    }

    public static Lane GetMode(int lines)
    {
        if (lines == 3)
            return Lane.lane3;
        if (lines == 4)
            return Lane.lane4;
        if (lines == 5)
            return Lane.lane5;
        return Lane.None;
    }

    public static int GetLaneInt(Lane lane)
    {
        if (lane == Lane.lane3)
            return 3;
        else if (lane == Lane.lane4)
            return 4;
        else if (lane == Lane.lane5)
            return 5;
        else
            return 0;
    }

    public static Lane GetMode(string modeString)
    {
        // Only 3key, 4key and 5key are recognised.
        if (modeString == GetModeString(3))
            return Lane.lane3;
        if (modeString == GetModeString(4))
            return Lane.lane4;
        if (modeString == GetModeString(5))
            return Lane.lane5;
        return Lane.None;
    }

    public static string GetModeString(Lane mode)
    {
        if (mode == Lane.lane3)
            return GetModeString(3);
        if (mode == Lane.lane4)
            return GetModeString(4);
        if (mode == Lane.lane5)
            return GetModeString(5);
        return null;
    }

    public static string GetModeString(int lines)
    {
        // Any count is accepted here, e.g. 7 gives 7key, but only 3 to 5 map back to a Lane.
        return lines + "key";
    }

    public static string GetDifficultyName(Difficulty difficulty)
    {
        switch (difficulty)
        {
            case Difficulty.easy:
                return Locale.Strings.HomeScreen_basic;
            case Difficulty.medium:
                return Locale.Strings.HomeScreen_normal;
            case Difficulty.hard:
                return Locale.Strings.HomeScreen_expert;
            default:
                // MidiExporter puts these names into file names, so every difficulty outside the
                // three shares the "none" string.
                return Locale.Strings.trophySetCompareType_none;
        }
    }

    public static string GetGraphicFileKey(string type)
    {
        // For example, type cover gives file_graphic_cover_hd.
        return File_Graphic_Prefix + type + "_" + ClientSettings.GraphicsResolution;
    }

    public static string GetAudioFileKey(string type)
    {
        // For example, type bgm gives file_audio_bgm_mp3.
        return File_Audio_Prefix + type + "_" + ClientSettings.audioFormat;
    }

    public static string GetSequenceFileKey(Lane mode, Difficulty difficulty)
    {
        return File_Sequence_Prefix + GetModeString(mode) + "_" + difficulty.ToString();
    }

    public static string GetSequenceFileKey(Difficulty difficulty)
    {
        // A difficulty without a default lane gets a null mode string, which concatenates as
        // empty: file_sequence__<difficulty>.
        return (GetSequenceFileKey(GetDefaultLane(difficulty), difficulty));
    }

    public static string GetLevelBundleFileKey(string type)
    {
        // The type does not enter the key, so every call gives file_levelbundle_android.
        return File_LevelBundle_Prefix + PlatformSuffix;
    }

    public static string GetGraphicWidthKey(string type)
    {
        return "graphic_width_" + type + "_" + ClientSettings.GraphicsResolution;
    }

    public static string GetGraphicHeightKey(string type)
    {
        return "graphic_height_" + type + "_" + ClientSettings.GraphicsResolution;
    }

    public static string PlatformSuffix
    { 
        get
        {
            string platformSuffix = string.Empty;

            // Fixed to android; no platform check is made.
            platformSuffix = "android";

            return platformSuffix;
        }
    }
}
