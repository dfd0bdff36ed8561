/*
 * Turns one row of the incentive configuration table into typed values, and uses the account's
 * last reward time to work out whether the activity is ready again. Every config getter goes
 * through Config and ConfigAttribute, which look the row up afresh on each read. A missing row
 * therefore gives null strings, IsActive false and zero numbers. TryGetReward sends a request
 * keyed by a fresh token. On success it copies the returned balance, VIP time and account table
 * rows into local state, then OnRewardReceived runs, then the caller's callback.
 */
using System;

// An incentive the shop offers: its setting comes from the IncentActivity table (IsActive, Reward, RewardValue,
// CooldownHours, CustomConfig1/2), the time the account last got its reward from AccountIncentActivity.
public abstract class IncentActivityBase : IIncentActivity
{
    public abstract IncentActivityId IncentActivityId { get; }
    public abstract IncentActivityType IncentActivityType { get; }
    public abstract bool IsEligibleToGetReward { get; }
    public abstract void SignalActivityPerformed();
    protected abstract void OnRewardReceived();

    DdbItem Config
    {
        // Looked up on each read, so a table refresh shows at once; null when the table has no row
        // for this id.
        get { return IncentActivityTable.Instance.GetActivity(IncentActivityId); }
    }

    string ConfigAttribute(string name)
    {
        var config = Config;
        // A missing row reads as null for every attribute instead of throwing.
        return config == null ? null : config.GetAttribute(name);
    }

    public bool IsActive
    {
        // Only the exact string "Yes" counts, so null, "yes" or "true" all read as inactive.
        get { return ConfigAttribute("IsActive") == "Yes"; }
    }

    public ConversionAttributeValue Reward
    {
        get
        {
            ConversionAttribute reward;
            // Both TryParse results are ignored, so a missing or bad RewardValue gives a Value of
            // 0.
            ConversionAttribute.TryParse(ConfigAttribute("Reward"), out reward);
            int value;
            int.TryParse(ConfigAttribute("RewardValue"), out value);
            return new ConversionAttributeValue() { ConversionAttribute = reward, Value = value };
        }
    }

    public string CustomConfig1
    {
        get { return ConfigAttribute("CustomConfig1"); }
    }

    public string CustomConfig2
    {
        get { return ConfigAttribute("CustomConfig2"); }
    }

    // Seconds until the activity comes back: its cooldown after the last reward.
    long SecondsToNextActivity
    {
        get
        {
            long? last = AccountIncentActivityTable.Instance.GetLastRewardReceivedTimeStamp(IncentActivityId);
            if (last == null)
            {
                // An activity never rewarded is ready now.
                return 0;
            }
            int cooldownHours;
            // A missing or bad CooldownHours parses to 0, which makes the activity ready again as
            // soon as it was rewarded.
            int.TryParse(ConfigAttribute("CooldownHours"), out cooldownHours);
            // Example: a last reward at 1000 with a 2 h cooldown gives 1000 + 7200 = 8200, which
            // is 3200 s left at server time 5000; from 8200 on, Math.Max pins it at 0. The 3600L
            // keeps the product in long arithmetic.
            return Math.Max(0, last.Value + cooldownHours * 3600L - DateTimeLib.ServerUnixTime);
        }
    }

    public bool IsReadyToPerformNextActivity
    {
        get { return SecondsToNextActivity == 0; }
    }

    // "h:mm:ss" until the activity comes back.
    public string NextActiveTime()
    {
        var left = TimeSpan.FromSeconds(SecondsToNextActivity);
        // TotalHours is cast instead of formatted, so waits of a day or more show as 26:05:09 and
        // do not wrap; 3200 s gives 0:53:20.
        return (int)left.TotalHours + left.ToString(@"\:mm\:ss");
    }

    // Claims the reward from the server (core/inav), which grants it and records the time.
    public void TryGetReward(Action<bool> callback)
    {
        string requestToken = Guid.NewGuid().ToString();
        string script = ServerScripts.Core_IncentAdsFree;
        // The same token is set on response, which is given the transaction when the reply is
        // parsed.
        string url = ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?token=" + requestToken
            + "&aid=" + AccountPortal.CurrentAccountID + "&iaid=" + IncentActivityId;

        DatabaseHubTransaction transaction = new DatabaseHubTransaction(url, true);
        ResponseBase response = new ResponseBase();
        response.transaction = transaction;
        response.requestToken = requestToken;
        response.script = script;

        // The indicator is hidden first thing in the callback, on success and on failure alike.
        ActivityView.Show();
        transaction.callback = t =>
        {
            ActivityView.Hide();
            bool ok = response.ParseTransaction(t);
            // The transaction is disposed right after parsing, and everything after this reads
            // from response.
            t.Dispose();
            if (ok)
            {
                ConversionAttribute balance;
                if (ConversionAttribute.TryParse(response.ParseStringResult("balanceType"), out balance))
                {
                    // The balance is set only when the reply names a type that parses; a missing
                    // balanceValue then sets it to 0.
                    balance.CurrentAmount = response.ParseIntResult("balanceValue", 0);
                }
                long? vipTimeRemain = response.ParseLongResult("vipTimeRemain");
                if (vipTimeRemain != null)
                {
                    VIPManagerInstance.Instance.UpdateExpireTime(vipTimeRemain.Value);
                }
                CurrencyWidget.SyncAllWidgets();
                CurrencyWidgetNewUI.SyncAllWidgets();
                // Merging the returned row records the new last-reward time that
                // SecondsToNextActivity reads; the version is then recorded and the cache saved.
                AccountIncentActivityTable.Instance.ddbTable.AppendResult(response.json, "ddbItem", true);
                AccountIncentActivityTable.Instance.recordedTableVersion = response.ParseStringResult("incentActivityVersion");
                AccountIncentActivityTable.Instance.SaveCacheFile();
                // The subclass hook runs only on success, and before the caller hears the result.
                OnRewardReceived();
            }
            if (callback != null)
            {
                // Also called with false, after the indicator is hidden; a null callback is
                // allowed.
                callback(ok);
            }
        };
        DatabaseHubWorker.Enqueue(transaction);
    }
}
