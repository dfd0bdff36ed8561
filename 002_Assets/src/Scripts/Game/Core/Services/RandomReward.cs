/*
 * Sends random reward spin and double requests to the server through DatabaseHubWorker, allowing
 * only one in flight at a time across both. Each request builds a query URL with a fresh Guid
 * token and attaches a response object. On completion it clears the busy flag, parses the reply,
 * invokes the callback and disposes the transaction.
 */
using System;
using UnityEngine;
using Meldania.Engine;

public static class RandomReward
{
    public static bool IsTransactioning { get { return (currentTransaction != null); } }

    static DatabaseHubTransaction currentTransaction;

    public static DatabaseHubTransaction Spin(
        int spinIndex,
        ConversionKey spinCurrencyType, 
        int spinCurrencyCurrentAmount,
        bool isThapsterMode,
        string accountId, 
        string facebookId, 
        string productId, 
        string playRequestId,
        Lane mode,
        Difficulty difficulty,
        Action<RandomRewardResponse> callback)
    {
        // When busy, the caller receives a synthesized error response synchronously and gets null
        // instead of a transaction.
        if (IsTransactioning)
        {
            if (callback != null)
            {
                RandomRewardResponse r = new RandomRewardResponse();
                r.error = true;
                callback(r);
            }

            return null;
        }

        var requestToken = Guid.NewGuid().ToString();
        var script = ServerScripts.Core_RandomReward;

        //+ Build url.
        string url = (ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?token=" + requestToken
            + "&spid=" + spinIndex
            + "&input=" + spinCurrencyType 
            + "&inputCurrent=" + spinCurrencyCurrentAmount 
            + "&aid=" + accountId 
            + "&fid=" + facebookId
            + "&pid=" + productId
            + "&prid=" + playRequestId
            + "&m=" + GameModeKeys.GetModeString(mode)
            + "&d=" + difficulty);

        if (isThapsterMode == true)
        {
            // istm=1 is added only when isThapsterMode is true; enum arguments in the URL above
            // are written with their ToString names.
            url += "&istm=1";
        }

        var spinTransaction = new DatabaseHubTransaction(url, true);
        RandomRewardResponse response = new RandomRewardResponse();

        response.transaction = spinTransaction;
        response.requestToken = requestToken;
        response.script = script;

        spinTransaction.callback = (DatabaseHubTransaction t) =>
        {
            // currentTransaction is cleared before the callback, so a callback that retries can
            // start a new request instead of getting the busy error.
            spinTransaction = null;
            currentTransaction = null;

            // The VIP expiry update depends on ParseTransaction returning true; the callback runs
            // either way.
            if (response.ParseTransaction(t))
            {
                //+ VIPTimeRemain is null if not found or trader.
                if (response.vipTimeRemain != null)
                {
                    VIPManagerInstance.Instance.UpdateExpireTime(response.vipTimeRemain.Value);
                }
            }

            if (callback != null)
            {
                callback(response);
            }

            // Disposed after the callback returns, so the callback must not keep t or
            // response.transaction for later use.
            t.Dispose();
        };

        currentTransaction = spinTransaction;
        DatabaseHubWorker.Enqueue(spinTransaction);
        return spinTransaction;
    }

    public static DatabaseHubTransaction Double(
        string accountId, 
        string playRequestId, 
        Action<DoubleRewardResponse> callback)
    {
        // Shares currentTransaction with Spin, so a pending spin blocks Double and the reverse.
        if (IsTransactioning)
        {
            if (callback != null)
            {
                DoubleRewardResponse r = new DoubleRewardResponse();
                r.error = true;
                callback(r);
            }

            return null;
        }

        var requestToken = Guid.NewGuid().ToString();
        var script = ServerScripts.Core_DoubleReward;
        
        //+ Build url.
        string url = (ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?token=" + requestToken
            + "&aid=" + accountId 
            + "&prid=" + playRequestId);

        var spinTransaction = new DatabaseHubTransaction(url, true);
        DoubleRewardResponse response = new DoubleRewardResponse();

        response.transaction = spinTransaction;
        response.requestToken = requestToken;
        response.script = script;

        spinTransaction.callback = (DatabaseHubTransaction t) =>
        {
            spinTransaction = null;
            currentTransaction = null;

            response.ParseTransaction(t);

            if (callback != null)
            {
                callback(response);
            }

            t.Dispose();
        };

        currentTransaction = spinTransaction;
        DatabaseHubWorker.Enqueue(spinTransaction);
        return spinTransaction;
    }
}
