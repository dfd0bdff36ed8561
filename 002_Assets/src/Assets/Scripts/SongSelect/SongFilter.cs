// Which songs a song-select list shows (SongFilterer applies it); the names are also shown and logged.
public enum SongFilter {
    All,
    Discover,
    Featured,
    NewRelease,
    TopChart,
    MyAlbum,
    Free,
    TC,
    TM_Exclusive,
    TM_Queue,
    ComingSoon,
    CustomTags,
    CustomTagsWithoutLock,
    RemoveSongByMode
}
