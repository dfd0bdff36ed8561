// The kind of flag FlagManager draws: a region's or a language's.
public enum FlagType
{
    Regions,
    Languages
}
