using System;

namespace Meldania.Notification.LocalNotiAdaptor
{
    public static class CountDownHelper
    {
        // Seconds until the next game day starts (midnight of the server's day).
        public static long GetNextDateCountDown()
        {
            DateTime now = DateTimeLib.ThapsterTime;
            return (long)Math.Ceiling((now.Date.AddDays(1) - now).TotalSeconds);
        }
    }
}
