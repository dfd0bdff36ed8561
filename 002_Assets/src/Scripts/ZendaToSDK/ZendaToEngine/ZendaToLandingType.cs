// Where a click on an ad leads (ZendaToHelper.GetLandingURL); the Facebook ones are told by their name.
public enum ZendaToLandingType {
    Browser,
    iOSAppStore,
    GooglePlayStore,
    FacebookFanpage,
    FacebookPhoto,
    FacebookProfile,
    FacebookEvent
}
