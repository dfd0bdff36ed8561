/*
 * Schedules an Android notification by calling a static Java method through AndroidJavaClass; on
 * any other platform the call returns without effect.
 */
using UnityEngine;

namespace Meldania.Notification.Local
{
    // Bridge to the Android notification plugin; other platforms have none.
    public static class AnroidLocalNotification
    {
        const string PluginClass = "net.agasper.unitynotification.UnityNotificationManager";

        public enum NotificationExecuteMode
        {
            Inexact,
            Exact,
            ExactAndAllowWhileIdle
        }

        public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor,
            bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            using (AndroidJavaClass plugin = new AndroidJavaClass(PluginClass))
            {
                // The colour is packed as 0xRRGGBB, e.g. (255, 128, 0) gives 255·65536 + 128·256 =
                // 16744448. The execute mode is sent as its ordinal, 0 to 2.
                plugin.CallStatic("SetNotification", id, delayMs, title, message, message, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0,
                    bigIcon, "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, (int)executeMode, "com.unity3d.player.UnityPlayerActivity");
            }
        }
    }
}
