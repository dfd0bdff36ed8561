/*
 * Sends a daily check-in request for the current account to a hub script and shows a loading view
 * while it runs. When the request completes, the response is parsed, analytics are tracked, the
 * VIP expiry is updated, and the result goes to the caller. DailyLogInNewRecord holds the parsed
 * board state, and its static Cache is shared with the dialog.
 */
using UnityEngine;
using System;

public static class DailyLogInNewAPI 
{
    private static DatabaseHubTransaction currentTransaction;
    /// <summary>
    /// True from enqueueing until the completion callback runs.
    /// </summary>
    public static bool IsTransactioning { get { return currentTransaction != null; } }

    public static DatabaseHubTransaction CheckIn(Action<DailyLogInNewResponse> callback)
    {
        var requestToken = Guid.NewGuid().ToString();
        var script = ServerScripts.Core_DailyCheckInNew;

        // Built from the second resolved server endpoint, the script name and the account id as
        // the aid query parameter.
        var url = ServerSettings.ResolvedServerEndPoint[1] + "/" + script;
        url += "?aid=" + AccountPortal.CurrentAccountID;

        var checkinTransaction = new DatabaseHubTransaction(url);
        var response = new DailyLogInNewResponse();
        response.transaction = checkinTransaction;
        response.requestToken = requestToken;
        response.script = script;

        ActivityView.Show("Loading In...");
        checkinTransaction.callback = t =>
        {
            ActivityView.Hide();
            checkinTransaction = null;
            currentTransaction = null;

            // ror forwards to the caller's callback and is passed by reference to
            // ParseTransaction.
            var ror = new Action<AccountSyncResponse>(r =>
            {
                if (callback != null) callback(response);
            });

            if (response.ParseTransaction(t, ref ror))
            {
                if (response.dailyLogInRecord.isJustCheckedIn)
                {
                    int dayIndex = response.dailyLogInRecord.TodayDateIndex;
                    MeldaniaAnalyticsTagManager.TrackEventDailyLogin(dayIndex);
                }

                if (response.vipTimeRemain != null)
                {
                    VIPManagerInstance.Instance.UpdateExpireTime((long)response.vipTimeRemain);
                }
            }

            // The caller's callback also runs here, but only while ror is still non-null after
            // parsing.
            if (ror != null)
            {
                if (callback != null) callback(response);
            }

            // Disposed after the callbacks so they can still read the transaction.
            t.Dispose();
        };

        currentTransaction = checkinTransaction;
        DatabaseHubWorker.Enqueue(checkinTransaction);

        return checkinTransaction;
    }
}

public class DailyLogInNewRecord
{
    /// <summary>
    /// Written by the dialog after a successful check-in, and read by Show and _Instantiate.
    /// </summary>
    public static DailyLogInNewRecord Cache;

    public string recordDate;

    public bool isJustCheckedIn;

    public string boardIndex; // String
    public string modifyCurrencyType;
    public int modifyCurrencyValue;
    public int modifyCurrencyBalance;

    public DailyLoginNewMeta currentMeta;

    public DailyLogInNewRecord(DailyLoginNewMeta meta)
    {
        currentMeta = meta;
    }

    public int TodayDateIndex { get { return GetDayIndex(recordDate); } }

    /// <summary>
    /// "05" gives 5, while null or non-numeric text gives -1.
    /// </summary>
    public int GetDayIndex(string dateString)
    {
        int day;
        if (int.TryParse(dateString, out day))
        {
            return day;
        }
        else return -1;
    }
}
