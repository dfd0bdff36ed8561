// The videos a song-request search found (none when it failed).
public struct SongVotingSearchResult
{
    public YoutubeSearchItem[] items;
}
