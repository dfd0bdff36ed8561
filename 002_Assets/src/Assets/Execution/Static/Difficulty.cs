// The difficulty of a level; the numbers are saved and counted from None (0).
public enum Difficulty
{
    None,
    easy,
    medium,
    hard,
    Unavailable
}
