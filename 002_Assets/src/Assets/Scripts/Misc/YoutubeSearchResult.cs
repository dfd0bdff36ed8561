using System;

// The search resolver's answer: {"items":[{"id":{..},"snippet":{..}},..]}.
[Serializable]
public class YoutubeSearchResult
{
    public YoutubeSearchItem[] items;
}
