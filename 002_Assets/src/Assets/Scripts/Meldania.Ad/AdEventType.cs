namespace Meldania.Ad {
    // What happened to an ad, as reported to the old ad server (core/adrp).
    public enum AdEventType {
        Show,
        Click,
        Skip,
        Close
    }
}
