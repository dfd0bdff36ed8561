// A section of the song list, in the order the sections are shown.
public enum ProductSectionType {
    None,
    NewRelease,
    WLS,
    FSD,
    FSW,
    Featured,
    ComingSoon,
    Custom
}
