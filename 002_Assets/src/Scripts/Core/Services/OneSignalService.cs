/*
 * Wraps the OneSignal push SDK. It initializes the SDK once per run with the app id and Google
 * project number from OneSignalConfig, fetches the device's OneSignal id into PushNotiSettings,
 * and asks the server whether the stored subscription still matches the signed-in account and
 * regions. Every path shares the static isInit flag: GetOneSigId initializes first when the flag
 * is false, then calls itself again to fetch the id. ReSyncAccount relies on the id that
 * GetOneSigId stored and hands any mismatch to PushNotificationService.Subscribe.
 */
using Meldania.Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldania.PushNotification
{
    public static class OneSignalService
    {
        /// <summary>
        /// Set by InitOneSigService right after Init returns without throwing, and by the obsolete
        /// variant only once the ids arrive; it gates every later Init call.
        /// </summary>
        public static bool isInit;

        public delegate void GetOneSigIDCallback(string oneSigIdReturn);
        public static GetOneSigIDCallback oneSignalIdDelegate;

        /// <summary>
        /// Becomes true when a notification handled by the Init delegate carries an isOpenFromNoti
        /// key; nothing in this class sets it back to false.
        /// </summary>
        public static bool isOpenFromNoti = false;


        /// <summary>
        /// Returns true when already initialized or when Init returns without throwing, and false
        /// only if Init throws; isInit then stays false, so a later call tries again.
        /// </summary>
        public static bool InitOneSigService()
        {
            string oneSigAppId = Engine.Config.Find<OneSignalConfig>().oneSigAppId;
            string googleProjNumber = Engine.Config.Find<OneSignalConfig>().googleProjNumber;

            if (!isInit)
            {
                try
                {
                    OneSignal.Init(oneSigAppId, googleProjNumber, delegate (string message, Dictionary<string, object> additionalData, bool isActive)
                    {
                        // Subscription follows whether an id was ever stored: a null or empty
                        // OneSignalId turns it off in this handler.
                        if (!string.IsNullOrEmpty(PushNotiSettings.OneSignalId))
                        {
                            OneSignal.SetSubscription(true);
                        }
                        else
                        {
                            OneSignal.SetSubscription(false);
                        }

                        OneSignal.EnableNotificationsWhenActive(true);

                        //+ Set isOpenFromNoti to true if app open from Noti.
                        if (additionalData != null && additionalData.ContainsKey("isOpenFromNoti"))
                        {
                            isOpenFromNoti = true;
                        }
                    }, false);
                    isInit = true;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        [System.Obsolete]
        public static bool InitOneSigServiceCallback(Action<string> callback)
        {
            string oneSigAppId = Engine.Config.Find<OneSignalConfig>().oneSigAppId;
            string googleProjNumber = Engine.Config.Find<OneSignalConfig>().googleProjNumber;

            if (!isInit)
            {
                OneSignal.Init(oneSigAppId, googleProjNumber, delegate (string message, Dictionary<string, object> additionalData, bool isActive)
                {
                    OneSignal.SetSubscription(true);
                    OneSignal.EnableNotificationsWhenActive(true);

                    // isInit becomes true only inside this id callback, so a repeat call made
                    // before the SDK reports ids runs Init again.
                    OneSignal.GetIdsAvailable((string userID, string pushToken) =>
                    {
                        PushNotiSettings.OneSignalId = userID;
                        callback(userID);
                        isInit = true;
                    });
                }, true);

                return true;
            }
            else
            {
                return true;
            }
        }

        public static void RegisterToOneSignalService(Action<string, string> callback)
        {
            OneSignal.SetSubscription(true);
            GetOneSigId(callback);
        }

        public static void GetOneSigId(Action<string, string> callback)
        {
            OneSignal.SetSubscription(true);
            string oneSigAppId = Engine.Config.Find<OneSignalConfig>().oneSigAppId;
            string googleProjNumber = Engine.Config.Find<OneSignalConfig>().googleProjNumber;

            // When not initialized, this initializes and recurses once; the recursion stops
            // because success sets isInit. If InitOneSigService returns false, the callback is
            // never invoked.
            if (!isInit)
            {
                // RE-INIT.
                if (OneSignalService.InitOneSigService())
                    OneSignalService.GetOneSigId(callback);
            }
            else
            {
                OneSignal.GetIdsAvailable((string oneSigId, string pushToken) =>
                {
                    // The id is persisted before the callback runs, so
                    // PushNotificationService.Subscribe can read it back from PushNotiSettings.
                    PushNotiSettings.OneSignalId = oneSigId;
                    // Got callback from server.
                    callback(oneSigId, pushToken);
                    return;
                });
            }
        }

        public static void ReSyncAccount()
        {
            if (!string.IsNullOrEmpty(PushNotiSettings.OneSignalId))
            {
                Action<oneSigSyncResponse> callback = (oneSigSyncResponse onesigResponse) =>
                {
                    if (onesigResponse.ok &&
                        onesigResponse.subscribe == "Yes")
                    {
                        // Only a response that is ok and subscribed is compared; any difference in
                        // account id, app region or user region sends the subscribe request again,
                        // with isShowPopup false, for the current values.
                        if (onesigResponse.accountId != AccountPortal.CurrentAccountID ||
                            onesigResponse.appRegionId != AppRegionMeta.DetectedAppRegionId ||
                            onesigResponse.userRegionId != AppRegionMeta.DetectedUserRegionId)
                        {
                            PushNotificationService.Subscribe(false);
                        }
                    }
                };

                NotiTableTransaction.CheckStatus(callback);
            }
        }
    }
}
