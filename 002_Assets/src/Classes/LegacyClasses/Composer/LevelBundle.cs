/*
 * Builds asset names by prefixing a type string, e.g. GetGraphicAssetName("x") gives "texture_x";
 * sequence names use the mode-difficulty string for a lane and difficulty.
 */
using UnityEngine;

public class LevelBundle : MonoBehaviour
{
    public static string GetAudioAssetName(string type)
    {        
        return "audio_" + type;
    }
    
    public static string GetGraphicAssetName(string type)
    {
        return "texture_" + type;
    }

    public static string GetSequenceAssetName(Lane lane, Difficulty diff)
    {
        return "midi_" + GameModeKeys.GetModeDiffcultyString(lane, diff);
    }
}
