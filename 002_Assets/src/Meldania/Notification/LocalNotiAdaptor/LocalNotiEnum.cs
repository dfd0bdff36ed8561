namespace Meldania.Notification.LocalNotiAdaptor
{
    // The kinds of local notification; a new one of a kind replaces the pending one.
    public enum LocalNotiEnum
    {
        DailyLoginNoti = 1
    }
}
