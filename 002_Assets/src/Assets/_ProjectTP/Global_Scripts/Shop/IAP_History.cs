/*
 * Keeps a local copy of each in-app purchase that the store has delivered but that has not yet
 * been confirmed as redeemed, so it can be recovered later. Each record is stored as JSON under
 * the prefix plus its transaction id. Pending writes a record, Complete deletes it and GetHistory
 * reads back all that remain. Every entry point does nothing or returns null unless the app runs
 * on the iPhone player.
 */
using UnityEngine;
using System.Collections.Generic;

public static class IAPHistory
{
    const string prefix = "IAPHistory_";


    public class IAPHistoryRecord
    {
        /// <summary>
        /// Two records with the same transaction id share a key, so saving the second overwrites
        /// the first.
        /// </summary>
        public string recordKey { get { return prefix + transactionId; } }
        public string transactionId;
        public string productId;
        public string receipt;
        /// <summary>
        /// All three strings must be non-empty; invalid records are never written, deleted or
        /// returned by GetHistory.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(this.transactionId)
                    && !string.IsNullOrEmpty(this.productId)
                    && !string.IsNullOrEmpty(this.receipt);
            }
        }

        public string ToJsonString()
        {
            if(this.IsValid == false)
            {
                return string.Empty;
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict["transactionId"] = this.transactionId;
            dict["productId"] = this.productId;
            dict["receipt"] = this.receipt;

            return MiniJSON.Serialize(dict);
        }

        /// <summary>
        /// Null or empty input leaves the record unchanged, as do missing keys, so partial JSON can
        /// yield an invalid record.
        /// </summary>
        public void FromJsonString(string json)
        {
            if(string.IsNullOrEmpty(json))
            {
                return;
            }

            Dictionary<string, object> dict = MiniJSON.Deserialize(json) as Dictionary<string, object>;

            if(dict.ContainsKey("transactionId"))
            {
                transactionId = (string)dict["transactionId"];
            }

            if (dict.ContainsKey("productId"))
            {
                productId = (string)dict["productId"];
            }

            if (dict.ContainsKey("receipt"))
            {
                receipt = (string)dict["receipt"];
            }
        }
    }

    public static bool HasHistory
    {
        get
        {
            // Off the iPhone player GetHistory returns null, so this is false there.
            IAPHistoryRecord[] records = GetHistory();

            return records != null && records.Length > 0;
        }
    }

    public static IAPHistoryRecord[] GetHistory()
    {
        if(UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return null;
        }

        // Every key under the prefix is read, and entries whose JSON lacks any of the three fields
        // are skipped rather than removed.
        string[] keys = PlayerPrefSettings.GetKeysWithPrefix(prefix);

        List<IAPHistoryRecord> records = new List<IAPHistoryRecord>();

        foreach (string key in keys)
        {
            string json = PlayerPrefSettings.GetString(key, null);

            IAPHistoryRecord record = new IAPHistoryRecord();
            record.FromJsonString(json);

            if (record.IsValid)
            {
                records.Add(record);
            }
        }

        // On iPhone this returns an empty array, not null, when nothing valid is stored.
        return records.ToArray();
    }


    public static void Pending(IAPHistoryRecord record)
    {
        if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        Save(record);
    }

    public static void Complete(IAPHistoryRecord record)
    {
        if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        Delete(record);
    }


    static void Save(IAPHistoryRecord record)
    {
        if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        if (record.IsValid)
        {
            PlayerPrefSettings.SetString(record.recordKey, record.ToJsonString());
        }
    }

    static void Delete(IAPHistoryRecord record)
    {
        if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        if (record.IsValid)
        {
            PlayerPrefSettings.DeleteKey(record.recordKey, true);
        }
    }
}
