/*
 * A fixed table of four quality presets, keyed by name and built once in the static constructor.
 * Each preset except the lowest links to the next lower one as its fallback.
 */
using System.Collections.Generic;
public class YoutubeQualityPreset
{
    static Dictionary<string, YoutubeQualityPreset> presets;

    public string key;
    // used when doing search in the video list
    public string videoExtension;
    public int videoResolution;
    public int audioBitrate;
    // used when the video couldn't be found
    public string fallbackPreset;
    // detail
    public bool isHd;

    /// <summary>
    /// The chain runs 720p to 360p to 240p to 144p. 144p has no fallback, which is what ends the
    /// search loop in RequestVideo.
    /// </summary>
    static YoutubeQualityPreset()
    {
        presets = new Dictionary<string, YoutubeQualityPreset>();
        presets.Add("144p", new YoutubeQualityPreset { key = "144p", videoExtension = ".3gp", videoResolution = 144, audioBitrate = 24 });
        presets.Add("240p", new YoutubeQualityPreset { key = "240p", videoExtension = ".3gp", videoResolution = 240, audioBitrate = 38, fallbackPreset = "144p" });
        presets.Add("360p", new YoutubeQualityPreset { key = "360p", videoExtension = ".mp4", videoResolution = 360, audioBitrate = 96, fallbackPreset = "240p" });
        presets.Add("720p", new YoutubeQualityPreset { key = "720p", videoExtension = ".mp4", videoResolution = 720, audioBitrate = 192, fallbackPreset = "360p", isHd = true });
    }

    public static Dictionary<string, YoutubeQualityPreset>.KeyCollection Keys { get { return presets.Keys; } }

    /// <summary>
    /// Uses the dictionary indexer, so an unknown key throws rather than returning null.
    /// </summary>
    public static YoutubeQualityPreset Get(string key)
    {
        return presets[key];
    }
}
