using System;

// A voted YouTube song request.
[Serializable]
public class TopVoteData
{
    public string Title;
    public string Channel;
    public string YoutubeId;
    public string Thumbnail;
}
