// Stand-in for the OneSignal Unity SDK 1.x: no notification ever arrives; the push id is the one the settings name.
using System.Collections.Generic;
using PluginsStandIn;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
	public delegate void IdsAvailable(string playerID, string pushToken);

	static NotificationReceived notificationDelegate;
	static bool subscribed = true;
	static bool notificationsWhenActive;

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate, bool autoRegister)
	{
		notificationDelegate = inNotificationDelegate;
	}

	public static void SetSubscription(bool enable)
	{
		subscribed = enable;
	}

	public static void EnableNotificationsWhenActive(bool enable)
	{
		notificationsWhenActive = enable;
	}

	public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
	{
		var settings = PluginSettings.Section("oneSignal");
		inIdsAvailableDelegate((string)settings["playerId"], subscribed ? (string)settings["pushToken"] : null);
	}
}
