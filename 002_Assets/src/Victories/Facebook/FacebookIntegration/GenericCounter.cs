/*
 * Builds a counter request with a fresh GUID token, the current account id and the key, then
 * queues it on DatabaseHubWorker. When the request completes, it is parsed into a ResponseBase
 * before the caller is called back.
 */
using System;

// Counts a click on the server (core/ctr), e.g. Facebook_<page>, iTunes_<song> or Youtube_<video>.
public static class GenericCounter
{
    public static void Count(string key, Action<ResponseBase> callback)
    {
        string requestToken = Guid.NewGuid().ToString();
        string script = ServerScripts.Core_Counter;
        DatabaseHubTransaction transaction = new DatabaseHubTransaction(ServerSettings.ResolvedServerEndPoint[0] + "/" + script +
            "?token=" + requestToken +
            "&aid=" + AccountPortal.CurrentAccountID +
            "&key=" + key);
        ResponseBase response = new ResponseBase();
        response.transaction = transaction;
        response.requestToken = requestToken;
        response.script = script;
        transaction.callback = (t) =>
        {
            // The response is filled from the transaction before the caller sees it.
            response.ParseTransaction(t);
            callback(response);
        };
        DatabaseHubWorker.Enqueue(transaction);
    }
}
