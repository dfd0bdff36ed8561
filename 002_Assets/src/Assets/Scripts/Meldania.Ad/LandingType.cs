namespace Meldania.Ad {
    // Where a click on an ad of the old ad server leads.
    public enum LandingType {
        None,
        Browser,
        iOSAppStore,
        GooglePlayStore,
        FacebookFanpage
    }
}
