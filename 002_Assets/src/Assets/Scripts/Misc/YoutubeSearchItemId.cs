using System;

// The id of a found video.
[Serializable]
public struct YoutubeSearchItemId
{
    public string videoId;
}
