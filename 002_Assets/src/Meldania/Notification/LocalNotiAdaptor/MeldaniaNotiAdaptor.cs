/*
 * Forwards a notification request to the Android bridge, turning the enum kind into its id and
 * seconds into milliseconds.
 */
using Meldania.Notification.Local;
using UnityEngine;

namespace Meldania.Notification.LocalNotiAdaptor
{
    // Schedules the device's local notifications (Android's through AnroidLocalNotification).
    public static class MeldaniaNotiAdaptor
    {
        public static void SetLocalNoti(LocalNotiEnum id, long secondsFromNow, string message, Color color, string title,
            bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "",
            AnroidLocalNotification.NotificationExecuteMode executeMode = AnroidLocalNotification.NotificationExecuteMode.Inexact)
        {
            // For example, 60 seconds becomes a delay of 60000 ms; Color converts implicitly to
            // the Color32 the bridge takes.
            AnroidLocalNotification.SendNotification((int)id, secondsFromNow * 1000, title, message, color, sound, vibrate, lights, bigIcon, executeMode);
        }
    }
}
