/// <summary>
/// Builds a localized section header as a prefix, a space and a suffix, e.g. the new-release prefix
/// followed by the region's SectionNewReleaseSuffix attribute. The prefix comes from Locale strings
/// and the suffix from region-specific localized attributes. For None or any unlisted type both
/// parts are null, and concatenation treats null as empty, so the result is a single space.
/// </summary>
public class ProductSectionHelper
{
    public static string GetSectionString(ProductSectionType section)
    {
        return GetSectionPrefix(section) + " " + GetSectionSuffix(section);
    }

    /// <summary>
    /// Only the six named section types have a prefix; None and every other value return null.
    /// </summary>
    private static string GetSectionPrefix(ProductSectionType section)
    {
        switch (section) {
        case ProductSectionType.None:
            return null;
        case ProductSectionType.NewRelease:
            return Locale.Strings.songSelectScreenSection_newRelease;
        case ProductSectionType.WLS:
            return Locale.Strings.songSelectScreenSection_weeklySale;
        case ProductSectionType.FSD:
            return Locale.Strings.songSelectScreenSection_fsd;
        case ProductSectionType.FSW:
            return Locale.Strings.songSelectScreenSection_fsw;
        case ProductSectionType.Featured:
            return Locale.Strings.songSelectScreenSection_featured;
        case ProductSectionType.ComingSoon:
            return Locale.Strings.songSelectScreenSection_comingSoon;
        default:
            return null;
        }
    }

    /// <summary>
    /// The suffix has a null default, so a region that defines no attribute yields a header that
    /// ends with a trailing space.
    /// </summary>
    private static string GetSectionSuffix(ProductSectionType section)
    {
        switch (section) {
        case ProductSectionType.None:
            return null;
        case ProductSectionType.NewRelease:
            return AppRegionMeta.Active.GetAttributeLocalized("SectionNewReleaseSuffix", null);
        case ProductSectionType.WLS:
            return AppRegionMeta.Active.GetAttributeLocalized("SectionWLSSuffix", null);
        case ProductSectionType.FSD:
            return AppRegionMeta.Active.GetAttributeLocalized("SectionFSDSuffix", null);
        case ProductSectionType.FSW:
            return AppRegionMeta.Active.GetAttributeLocalized("SectionFSWSuffix", null);
        case ProductSectionType.Featured:
            return AppRegionMeta.Active.GetAttributeLocalized("SectionFeaturedSuffix", null);
        case ProductSectionType.ComingSoon:
            return AppRegionMeta.Active.GetAttributeLocalized("SectionComingSoonSuffix", null);
        default:
            return null;
        }
    }
}
