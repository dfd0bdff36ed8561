/*
 * Sends push-notification subscription requests to the server's notification script and returns
 * each parsed reply to the caller. Subscribe, Unsubscribe and CheckStatus differ only in the query
 * they append. Each goes through Call, which builds the URL from the first resolved endpoint plus
 * account, OS and region parameters, queues a DatabaseHubTransaction on the worker and returns it.
 * The static currentTransaction field holds the most recently queued request, so IsTransactioning
 * is true from the enqueue until a reply's callback clears it.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using Meldania.Engine;

public static class NotiTableTransaction
{
    public static bool IsTransactioning { get { return currentTransaction != null; } }

    public static DatabaseHubTransaction Subscribe(Action<oneSigSyncResponse> callback)
    {
        return Call(null, ServerScripts.Core_NotiTable, "&onesigid=" + PushNotiSettings.OneSignalId + "&subscribe=1", false, HandleSyncResult, callback);
    }

    [System.Obsolete]
    public static DatabaseHubTransaction Unsubscribe(Action<oneSigSyncResponse> callback)
    {
        return Call(null, ServerScripts.Core_NotiTable, "&onesigid=" + PushNotiSettings.OneSignalId, false, HandleSyncResult, callback);
    }


    public static DatabaseHubTransaction CheckStatus(Action<oneSigSyncResponse> callback)
    {
        return Call(null, ServerScripts.Core_NotiTable, "&onesigid=" + PushNotiSettings.OneSignalId + "&filter=status", false, HandleSyncResult, callback);
    }


    private static DatabaseHubTransaction Call(string customEndpoint, string script, string addUrlParams, bool syncAfter, Action<oneSigSyncResponse> resultHandler, Action<oneSigSyncResponse> callback=null, bool forceBypass=false)
    {
        // A fresh GUID is stored on the response as its request token, tying that response object
        // to this one request.
        string token = Guid.NewGuid().ToString();
        string endpoint = string.IsNullOrEmpty(customEndpoint) ? ServerSettings.ResolvedServerEndPoint[0] : customEndpoint;

        string urlToCall = endpoint + "/" + script;
        {
            urlToCall = urlToCall
                + "?aid="   + AccountPortal.CurrentAccountID
                + "&os="    + UnityEngine.SystemInfo.operatingSystem
                + "&appregionid=" + AppRegionMeta.DetectedAppRegionId
                + "&userregionid=" + AppRegionMeta.DetectedUserRegionId;

            urlToCall += addUrlParams;
        }

        var onesigTransaction = new DatabaseHubTransaction(urlToCall);
        var response = new oneSigSyncResponse();
        response.transaction = onesigTransaction;
        response.requestToken = token;
        response.script = script;

        // The callback clears currentTransaction before parsing the reply, so the caller's
        // callback sees IsTransactioning as false and can start another request.
        onesigTransaction.callback = delegate (DatabaseHubTransaction t)
        {
            onesigTransaction = null;
            currentTransaction = null;

            response.ParseTransaction(t);

            if (callback != null)
                callback(response);
        };


        DatabaseHubWorker.Enqueue(onesigTransaction);
        currentTransaction = onesigTransaction;

        return onesigTransaction;
    }

    private static DatabaseHubTransaction currentTransaction = null;

    private static void HandleSyncResult(oneSigSyncResponse response)
    {
    }
}
