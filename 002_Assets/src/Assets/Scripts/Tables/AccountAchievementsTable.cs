/*
 * Exposes one cached table of the account's achievement records, set up once in the static
 * constructor, with lookup by range key and a completion check.
 */
using UnityEngine;

public class AccountAchievementsTable : TableBase
{
	public static AccountAchievementsTable Instance { get; private set; }

	static AccountAchievementsTable ()
	{
		Instance = new AccountAchievementsTable ();
		Instance.Setup (ServerScripts.Core_GenericQuery, EncodeHelper.Md5Hash ("accountachievements.cache"),
			"AccountAchievements", "AccountId", "AccountAchievementId");
	}

	/// <summary>
	/// Scans every item and returns the first whose range key matches, or null.
	/// </summary>
	public DdbItem GetAccountAchievement (string accountAchievementId)
	{
		foreach (var item in ddbTable.Items)
		{
			if (item.GetRangeKey () == accountAchievementId)
				return item;
		}
		return null;
	}

	public bool IsCompleted (string accountAchievementId)
	{
		var item = GetAccountAchievement (accountAchievementId);
		// A missing record counts as not completed, and only the exact attribute value "Yes"
		// counts as done.
		return item == null ? false : (item.GetAttribute ("IsCompleted") == "Yes");
	}
}
