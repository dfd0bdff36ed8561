/*
 * Shows the push subscription suggestion box and routes the player's choice to analytics and, on
 * confirm, to PushNotificationService.Subscribe with the thank-you popup enabled.
 */
using Meldania.Engine;
using UnityEngine;

public static class PopupNotification
{
    public static void ShowSubscribeSuggestionMsgBox()
    {
        // Persisted before the box appears, so the flag is set whether the player confirms or
        // cancels.
        PushNotiSettings.IsSuggestionShown = true;

        MeldaniaAnalyticsTagManager.TrackEventPopupSubscribeShow();

        MsgBox.OKCancel(
            Locale.Strings.noti_subscribe,
            Locale.Strings.noti_subscribe_desc,
            () =>
            {
                // Off a real mobile device the confirm button does nothing, not even the confirm
                // analytics event.
                if (ApplicationHelper.IsOnRealMobile == false)
                {
                    return;
                }

                MeldaniaAnalyticsTagManager.TrackEventPopupSubscribeConfirm();
                PushNotificationService.Subscribe(true, null, () =>
                {
                    MeldaniaAnalyticsTagManager.TrackEventSubscribeSuccess();
                }, () =>
                 {
                     MeldaniaAnalyticsTagManager.TrackEventSubscribeFail();
                 });
            },
            () =>
            {
                MeldaniaAnalyticsTagManager.TrackEventPopupSubscribeCancel();
            });
    }
}
