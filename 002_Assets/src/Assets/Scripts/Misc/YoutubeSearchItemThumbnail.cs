using System;

// One thumbnail image of a found video.
[Serializable]
public struct YoutubeSearchItemThumbnail
{
    public string url;
}
