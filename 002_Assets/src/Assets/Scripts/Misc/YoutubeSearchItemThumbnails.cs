using System;

// The thumbnails of a found video, of which the song request list shows the medium one.
[Serializable]
public struct YoutubeSearchItemThumbnails
{
    public YoutubeSearchItemThumbnail medium;
}
