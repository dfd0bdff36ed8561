/*
 * Wraps one cached table of per-account activity records as a singleton and reads or writes the
 * LastTimestamp attribute of the record for a given IncentActivityId. Every access goes through
 * GetRecentActivityRecord, so the getters return null and the setter does nothing when no record
 * exists.
 */
using System;

public class AccountIncentActivityTable : TableBase
{
    public static AccountIncentActivityTable Instance
    {
        get;
        private set;
    }

    static AccountIncentActivityTable()
    {
        Instance = new AccountIncentActivityTable();
        Instance.Setup(ServerScripts.Core_AccountIncentActivityQuery, EncodeHelper.Md5Hash("accountincentactivity.cache"), "AccountIncentActivity", "AccountId", "IncentActivityId_Scope");
    }

    public AccountIncentActivityTable()
    {
    }

    public DdbItem GetRecentActivityRecord(IncentActivityId incentActivityId)
    {
        foreach (DdbItem item in this.ddbTable.Items)
        {
            // Compares the item's range key with the id's ToString text and returns the first
            // match in Items order.
            if(item.GetRangeKey().Equals(incentActivityId.ToString()))
            {
                return item;
            }
        }

        return null;
    }

    public bool HasActivityRecord(IncentActivityId incentActivityId)
    {
        return this.GetRecentActivityRecord(incentActivityId) != null;
    }

    public long? GetLastRewardReceivedTimeStamp(IncentActivityId incentActivityId)
    {
        DdbItem record = GetRecentActivityRecord(incentActivityId);

        if(record != null)
        {
            return record.GetAttributeLongNullable("LastTimestamp");
        }

        return null;
    }

    public void SetLastRewardReceivedTimeStamp(IncentActivityId incentActivityId, string lastTimestamp)
    {
        DdbItem record = GetRecentActivityRecord(incentActivityId);

        if(record != null)
        {
            // IncentAdsFreeVIP.ResetIncentAdsVIPButton calls this with string.Empty after a
            // successful server reset.
            record.SetAttribute("LastTimestamp", lastTimestamp, true);
        }
    }
}
