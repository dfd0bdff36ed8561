/*
 * Stores push notification preferences in PlayerPrefSettings under three fixed keys: whether the
 * server confirmed a subscription, whether the suggestion box was shown, and the OneSignal id.
 * ResetClientData deletes all three.
 */
using UnityEngine;

public static class PushNotiSettings
{
    public const float PUSH_SUGGESTION_DELAY_TIME = 1f;
    public const int MIN_LEVEL_TO_SUGGEST_PUSH = 3;

    #region User Defines Settings

    const string SubscribedKey = "PushNoti_Subscribed";

    const string SuggestionShownKey = "PushNoti_SuggestionShown";

    const string OneSignalIdKey = "PushNoti_OneSignalId";

    //+ Replace "IsPushSubscribed".
    public static bool IsUserSubscribed
    {
        get { return PlayerPrefSettings.WrapGetBool(SubscribedKey, false); }
        set { PlayerPrefSettings.WrapSetBool(SubscribedKey, value); }
    }

    public static bool IsSuggestionShown
    {
        get { return PlayerPrefSettings.WrapGetBool(SuggestionShownKey, false); }
        set { PlayerPrefSettings.WrapSetBool(SuggestionShownKey, value); }
    }

    public static string OneSignalId
    {
        // Yields null rather than an empty string when no id has been stored, which is why callers
        // test it with string.IsNullOrEmpty.
        get { return PlayerPrefSettings.GetString(OneSignalIdKey, null); }
        set { PlayerPrefSettings.SetString(OneSignalIdKey, value); }
    }
    #endregion


    #region Client-side Persistent Data
    public static void ResetClientData()
    {
        PlayerPrefSettings.DeleteKey(OneSignalIdKey, true);

        PlayerPrefSettings.DeleteKey(SubscribedKey, true);
        PlayerPrefSettings.DeleteKey(SuggestionShownKey, true);
    }
    #endregion
}
