// Where the current song comes from.
public enum TheGameMode
{
    None,
    Classic,
    YouTube
}
