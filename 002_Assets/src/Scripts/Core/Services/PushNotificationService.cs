/*
 * Drives the subscribe flow. It first makes sure OneSignal is registered and an id is stored, then
 * sends the subscribe request to the server. When the server answers ok with subscribe "Yes", it
 * persists IsUserSubscribed and can show a thank-you box. The caller's success and error actions,
 * plus an optional button to re-show, are carried through each callback step.
 */
using Meldania.Engine;
using Meldania.PushNotification;
using System;
using UnityEngine;

public static class PushNotificationService
{
    /// <summary>
    /// Set while the thank-you box is open so repeated successes don't stack a second box; the
    /// box's OK action clears it.
    /// </summary>
    static bool showingDialog = false;

    public static void InitService(Action onSuccess = null, Action onError = null)
    {
        OneSignalService.InitOneSigService();
    }

    public static void Subscribe(bool isShowPopup = true, GameObject subButton = null, Action onSuccess = null, Action onError = null)
    {
        OneSignalService.RegisterToOneSignalService((onesigId, pushToken) =>
        {
            // Checks the stored id rather than the onesigId argument; GetOneSigId writes it just
            // before calling back, so an empty id from the SDK ends in onError.
            if (!string.IsNullOrEmpty(PushNotiSettings.OneSignalId))
            {
                CallToSubscribe(isShowPopup, subButton, onSuccess, onError);
            }
            else if (onError != null) { onError(); }
        });
    }

    private static void CallToSubscribe(bool isShowPopup, GameObject subButton = null, Action onSuccess = null, Action onError = null)
    {
        ActivityView.Show("Updating...");
        NotiTableTransaction.Subscribe((oneSigSyncResponse response) =>
        {
            // A response that is neither ok with "Yes" nor an error calls neither action;
            // ActivityView.Hide runs in every case.
            if (response.ok &&
                response.subscribe == "Yes")
            {
                PushNotiSettings.IsUserSubscribed = true;
                OnSubscribeSuccess(isShowPopup);
                if (onSuccess != null) { onSuccess(); }
            }
            else if (response.error)
            {
                //+ Show button again.
                if (subButton != null) { subButton.SetActive(true); }
                if (onError != null) { onError(); }
            }

            ActivityView.Hide();
        });
    }

    [System.Obsolete]
    public static void Unsubscribe()
    {
        NotiTableTransaction.Unsubscribe((oneSigSyncResponse response) =>
        {
            if (response.ok &&
                response.subscribe == "No")
            {
                PushNotiSettings.IsUserSubscribed = false;
                OnUnsubscribeSuccess();
            }
        });
    }

    private static void OnSubscribeSuccess(bool isShowPopup)
    {
        if (isShowPopup)
        {
            if (!showingDialog)
            {
                showingDialog = true;

                MsgBox.OK(
                    Locale.Strings.noti_subscribe_thankyou,
                    Locale.Strings.noti_subscribe_thankyou_desc,
                    () =>
                    {
                        showingDialog = false;
                    }
                );
            }
        }
    }


    private static void OnUnsubscribeSuccess()
    {
    }
}
