/*
 * Tracks daily play counts for accounts in a cached table keyed by account id and a
 * "Date_ProductId" range key, reached through the single Instance built in the static constructor.
 * GetPlayCount scans the cached items, and ReachedFreeLimit and ReachedPassLimit compare its
 * counts with limits from ProductsTable and AccountPortal. The server date of the last successful
 * scan is kept in recordedPlayDate, written to and read from the cache file, and compared with the
 * current server date for scan filtering and recovery.
 */
using System;
using System.Collections.Generic;
using System.IO;

[System.Obsolete]
public class AccountPlaysTable : TableBase
{
	public static AccountPlaysTable Instance { get; private set; }

	const int version = 0;

	string recordedPlayDate;

	static AccountPlaysTable()
	{
		Instance = new AccountPlaysTable();

		Instance.Setup(
			ServerScripts.Core_AccountPlaysQuery,
			EncodeHelper.Md5Hash("accountplays.cache"),
			"AccountPlays",
			"AccountId",
			"Date_ProductId");
	}

	public AccountPlaysTable()
	{
	}

	public int GetPlayCount(string productId, string key)
	{
		foreach (var item in ddbTable.Items)
		{
			// The date part of the key is ignored, so the first item in table order whose range
			// key ends with productId is used; a missing or non-integer count moves on to the next
			// item instead of returning.
			if (item.GetRangeKey().EndsWith(productId))
			{
				string rawCount = item.GetAttribute(key);

				int count = 0;
				if (!string.IsNullOrEmpty(rawCount) && Int32.TryParse(rawCount, out count))
				{
					return count;
				}
			}
		}

		return 0;
	}

	public bool ReachedFreeLimit(string productId)
	{
		if (!ProductsTable.Instance.IsFreeActive(productId))
		{
			return false;
		}

		int playLimit = ProductsTable.Instance.GetFreeDailyLimit(productId);
		// A limit of 0 counts as no cap, so the product never reports as exhausted.
		if (playLimit == 0)
		{
			return false;
		}

		int freePlayCount = GetPlayCount(productId, "FreePlay");
		// Example: a daily limit of 3 and a FreePlay value of "3" give true, and "2" gives false.
		return freePlayCount >= playLimit;
	}

	public bool ReachedPassLimit(string productId)
	{
		int playLimit = AccountPortal.CurrentAccountPassDailyLimit;
		if (playLimit == 0)
		{
			return false;
		}

		int countToday = GetPlayCount(productId, "PassPlay");
		return countToday >= playLimit;
	}

	protected override void CustomDelete()
	{
		recordedPlayDate = null;
	}

	protected override void CustomSave(BinaryWriter writer)
	{
		writer.Write(version);

		// A flag is written before the string so that a null or empty date round-trips as absent;
		// CustomLoad must read the same sequence of int, bool and optional string.
		bool hasRecordedPlayDate = !string.IsNullOrEmpty(recordedPlayDate);
		writer.Write(hasRecordedPlayDate);
		if (hasRecordedPlayDate)
		{
			writer.Write(recordedPlayDate);
		}
	}

	protected override void CustomLoad(BinaryReader reader)
	{
		int cacheFileVersion = reader.ReadInt32();
		bool hasRecordedPlayDate = reader.ReadBoolean();
		if (hasRecordedPlayDate)
		{
			recordedPlayDate = reader.ReadString();
		}
	}

	protected override bool CustomScanFilter()
	{
		return DateTimeLib.ServerDateString == recordedPlayDate;
	}

	protected override void OnScanSuccess()
	{
		recordedPlayDate = DateTimeLib.ServerDateString;
	}

	protected override bool CustomNeedRecover
	{
		// Recovery is also needed when recordedPlayDate is null, since no server date equals null.
		get	{ return DateTimeLib.ServerDateString != recordedPlayDate; }
	}

	public void SetRecordLocal(Dictionary<string, object> json,
	                           string playsVersion,
	                           string date)
	{
	}
}
