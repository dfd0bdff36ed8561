/*
 * Tracks a repeatable ad-watch activity in which each signal raises a counter stored in
 * PlayerPrefSettings, and the reward opens once the counter reaches the current tier's maximum.
 * Tiers come from a list parsed out of CustomConfig1. The tier index advances after each reward
 * until the period set by CustomConfig2 has elapsed, which drops it back to the first tier. The
 * counter, tier index and period start all live in preference keys, and lazy getters load them on
 * first use. Static helpers reset the counter on the server or move the period start back.
 */
using System;
using UnityEngine;

public class IncentAdsFreeVIP : IncentActivityBase
{
    public IncentAdsFreeVIP()
    {
    }
    //Max signal can be received
    int[] signalMaximumArray;
    //Counter signal received
    int signalCounter = -1;

    //Update reset time
    IncentActivityType incentActivityType;
    /// <summary>
    /// Period length in hours, loaded from CustomConfig2 by UpdateResetTime; it is -1 until then.
    /// </summary>
    int resetTime = -1;
    /// <summary>
    /// Position in signalMaximumArray; -1 means it has not yet been read from the
    /// IncentAdsFreeVIP_MaximumIndex key.
    /// </summary>
    int signalMaximumIndex = -1;

    public int SignalCounter
    {
        get
        {
            // -1 marks the counter as not loaded, so the first read pulls the stored value,
            // defaulting to 0.
            if (signalCounter < 0)
                UpdateSignalCounter();
            return signalCounter;
        }

        set
        {
            signalCounter = value;
        }
    }

    public int SignalMaximumIndex
    {
        get
        {
            return signalMaximumIndex;
        }
    }

    public int SignalMaximum
    {
        get
        {
            // The array and index are filled together on first access. Example: CustomConfig1
            // decoding to 3, 5, 10 with a stored index of 1 gives a maximum of 5; with no parsable
            // list the maximum is 0.
            if (signalCounter < 0 || signalMaximumArray == null)
                UpdateSignalMaximun();
            return signalMaximumArray == null ? 0 : signalMaximumArray[signalMaximumIndex];
        }
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.IncentAdsDailyFreeVIP;
        }
    }

    public override IncentActivityType IncentActivityType
    {
        get
        {
            return IncentActivityType.Repeat;
        }
    }

    public override void SignalActivityPerformed()
    {
        // Counts only while the inherited readiness check passes and the counter is below the tier
        // maximum, so at 5 of 5 further signals are ignored.
        if (IsReadyToPerformNextActivity && SignalCounter < SignalMaximum)
        {
            SignalCounter++;
            PlayerPrefSettings.SetString("IncentAdsFreeVIP_SignalCounter", SignalCounter.ToString());
        }
    }

    public override bool IsEligibleToGetReward
    {
        get
        {
            // With a maximum of 0 this holds as soon as the counter loads, since 0 >= 0.
            return SignalCounter >= SignalMaximum;
        }
    }

    protected override void OnRewardReceived()
    {
        // The counter is zeroed first, so the value written after ShouldTimeReset updates the tier
        // index is 0.
        SignalCounter = 0;
        ShouldTimeReset(true);
        PlayerPrefSettings.SetString("IncentAdsFreeVIP_SignalCounter", SignalCounter.ToString());
    }

    public void ShouldTimeReset(bool updateMaximumIndex)
    {
        string timeReset = PlayerPrefSettings.GetString("IncentAdsFreeVIP_TimeReset", null);
        // Both reloads run before the comparison: resetTime is needed below, and the index is
        // refreshed from its key before it is changed.
        UpdateResetTime();
        UpdateSignalMaximun();
        // No stored start yet, so this call opens the first period at the current time.
        if (string.IsNullOrEmpty(timeReset))
        {
            if (updateMaximumIndex)
                signalMaximumIndex += signalMaximumArray != null && signalMaximumIndex < signalMaximumArray.Length - 1 ? 1 : 0;
            PlayerPrefSettings.SetString("IncentAdsFreeVIP_TimeReset", DateTimeLib.ToUnixTime(DateTime.UtcNow).ToString());
        }
        else
        {
            long oldTime;
            // An unparsable stored value leaves oldTime at 0. The elapsed time then becomes the
            // whole timestamp in hours, and the period resets.
            long.TryParse(timeReset, out oldTime);
            // Treating timestamps as seconds, integer division yields whole hours: 86399 seconds
            // gives 23 and 90000 gives 25.
            long totalTime = (DateTimeLib.ToUnixTime(DateTime.UtcNow) - oldTime) / 3600;
            // Example with resetTime 24: after 25 elapsed hours the index drops to the first tier
            // and the period restarts; after 23 hours the index is kept and may advance.
            if (totalTime >= resetTime)
            {
                signalMaximumIndex = 0;
                PlayerPrefSettings.SetString("IncentAdsFreeVIP_TimeReset", DateTimeLib.ToUnixTime(DateTime.UtcNow).ToString());
            }
            else if (updateMaximumIndex)
                signalMaximumIndex += signalMaximumArray != null && signalMaximumIndex < signalMaximumArray.Length - 1 ? 1 : 0;
        }
        PlayerPrefSettings.SetString("IncentAdsFreeVIP_MaximumIndex", signalMaximumIndex.ToString());
    }

    void UpdateSignalCounter()
    {
        string playerPrefs = PlayerPrefSettings.GetString("IncentAdsFreeVIP_SignalCounter", null);
        if (playerPrefs != null)
            int.TryParse(playerPrefs, out signalCounter);
        else
            signalCounter = 0;
    }

    void UpdateSignalMaximun()
    {
        string playerPrefs = PlayerPrefSettings.GetString("IncentAdsFreeVIP_MaximumIndex", null);

        if (playerPrefs != null)
            int.TryParse(playerPrefs, out signalMaximumIndex);
        else
            signalMaximumIndex = 0;


        // The tier list is parsed once per instance, and entries that fail to parse become 0.
        if (signalMaximumArray == null)
        {
            string[] maxArray = StringList.Decode(this.CustomConfig1);
            if (maxArray != null && maxArray.Length > 0)
            {
                signalMaximumArray = new int[maxArray.Length];
                for (int i = 0; i < maxArray.Length; i++)
                    int.TryParse(maxArray[i], out signalMaximumArray[i]);
            }
        }

    }

    void UpdateResetTime()
    {
        // A null config means a one-hour period; a non-numeric value gives 0, so any elapsed time
        // resets the tier.
        if (this.CustomConfig2 != null)
            int.TryParse(this.CustomConfig2, out this.resetTime);
        else
            this.resetTime = 1;
    }

    /// <summary>
    /// Asks the server script to reset this feature for the account and zeroes the stored counter
    /// locally before the reply arrives. Being static, it does not touch the in-memory counter of
    /// an existing instance.
    /// </summary>
    public static void ResetIncentAdsVIPButton(string accountId, Action<ResponseBase> callback =
                    null)
    {
        string requestToken = Guid.NewGuid().ToString();
        string script = ServerScripts.Core_IncentAdsFreeReset;

        // The request goes to the second resolved endpoint, with the account id passed as the aid
        // query parameter.
        string query = ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?aid=" + accountId;
        DatabaseHubTransaction expireTransaction = new DatabaseHubTransaction(query, true, null);
        ResponseBase response = new ResponseBase();
        response.transaction = expireTransaction;
        response.requestToken = requestToken;
        response.script = script;

        ActivityView.Show("Resetting Incent Ads VIP...");
        PlayerPrefSettings.SetString("IncentAdsFreeVIP_SignalCounter", "0");
        // The callback is attached before Enqueue so that it is in place when the worker finishes.
        expireTransaction.callback = new Action<DatabaseHubTransaction>(t =>
        {
            ActivityView.Hide();

            expireTransaction = null;

            if (response.ParseTransaction(t))
            {
                // On a parsed success the activity's LastTimestamp is cleared to an empty string.
                // On failure nothing local changes beyond the counter already zeroed.
                AccountIncentActivityTable.Instance.SetLastRewardReceivedTimeStamp(IncentActivityId.IncentAdsDailyFreeVIP, string.Empty);
            }
            else
            {

            }

            // The transaction is disposed before the caller's callback runs, and that callback
            // receives the response on both success and failure.
            t.Dispose();

            if (callback != null)
            {
                callback(response);
            }
        });

        DatabaseHubWorker.Enqueue(expireTransaction);
    }
    public static void ResetTimeNextLoop()
    {
        // Moves the period start back 86400 seconds, so the next ShouldTimeReset sees at least 24
        // elapsed hours and resets the tier whenever resetTime is 24 or less.
        PlayerPrefSettings.SetString("IncentAdsFreeVIP_TimeReset", (DateTimeLib.ToUnixTime(DateTime.UtcNow) - (24 * 60 * 60)).ToString());
        MsgBox.OK("FREE VIP", "Force checkpoint back 24 Hrs.", null, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
    }
}
