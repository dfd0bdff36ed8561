// How a song list is ordered (SongSorter applies it); the names are also the sort popup's items.
public enum SongSorting
{
    Default,
    Name,
    Price,
    Difficulty,
    Artist,
    Date,
    DateAndLock,
    DateAndTopOrder,
    Rank,
    Free,
    PurchaseDate,
    FeaturedTopOrder
}
