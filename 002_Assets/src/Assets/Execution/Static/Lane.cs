// The number of lanes of a level; the numbers are saved and counted from None (0).
public enum Lane
{
    None,
    lane1,
    lane2,
    lane3,
    lane4,
    lane5
}
