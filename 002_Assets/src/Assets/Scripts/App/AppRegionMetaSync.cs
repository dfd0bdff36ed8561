/*
 * Asks the server which app region and user region apply to this client, and stores the answers as
 * AppRegionMeta's detected ids. One transaction is queued per Sync call, and a static field tracks
 * the last queued one until its callback runs. Storing a changed detected app region can switch
 * AppRegionMeta.Active when the user has no saved selection.
 */
using System;
using UnityEngine;

public static class AppRegionMetaSync
{
    private static DatabaseHubTransaction currentTransaction = null;
    /// <summary>
    /// True from the moment Sync queues a transaction until that transaction's callback runs.
    /// </summary>
    public static Boolean IsTransactioning { get { return currentTransaction != null; } }

    public static DatabaseHubTransaction Sync(Action<AppRegionMetaSyncResponse> callback = null)
    {
        // A fresh GUID is recorded on the response object with the script name.
        string requestToken = System.Guid.NewGuid().ToString();
        string script = ServerScripts.Core_AppRegionMetaSync;
        string url = ServerSettings.ResolvedServerEndPoint[0] + "/" + script;
        DatabaseHubTransaction transaction = new DatabaseHubTransaction(url);

        AppRegionMetaSyncResponse response = new AppRegionMetaSyncResponse();
        response.transaction = transaction;
        response.requestToken = requestToken;
        response.script = script;

        // The tracking field is cleared first. The detected ids are updated only when the response
        // parses. The caller's callback runs in both cases, with the response, so the caller can
        // inspect failures.
        transaction.callback = delegate(DatabaseHubTransaction t)
        {
            transaction = null;
            currentTransaction = null;

            if (response.ParseTransaction(t))
            {
                AppRegionMeta.DetectedAppRegionId = response.appRegionId;
                AppRegionMeta.DetectedUserRegionId = response.userRegionId;
            }
            if (callback != null)
            {
                callback(response);
            }
        };

        DatabaseHubWorker.Enqueue(transaction);
        currentTransaction = transaction;
        return transaction;
    }
}
