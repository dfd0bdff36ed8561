/*
 * Reads the current account's best score, combo, perfect count, accuracy and trophy counts from a
 * cached table keyed by account id and a leaderboard key built by LeaderboardHelper.Key from
 * product, lane, difficulty and thapster flag. Every lookup rebuilds that key and fetches the item
 * for AccountPortal.CurrentAccountID, so results follow whichever account is current at call time.
 * Integer getters come in pairs: the nullable form returns null for a missing item or an empty or
 * unparsable attribute, and the plain form turns that null into 0. Trophy counts fall back to
 * TrophyHelper when the attribute is absent. SetRecordLocal appends a server result to the cache
 * and saves it with a new version.
 */
using System;
using System.Collections.Generic;

public class AccountScoresTable : TableBase
{
	public static AccountScoresTable Instance { get; private set; }

	static AccountScoresTable()
	{
		Instance = new AccountScoresTable();

		Instance.Setup(ServerScripts.Core_GenericQuery,
				       EncodeHelper.Md5Hash("accountscores.cache"),
				       "AccountScores",
				       "AccountId",
				       "ProductId_Mode_Difficulty");
	}
	
	public AccountScoresTable()
	{
	}

	/// <summary>
	/// Returns null when the account has no record for this combination, which GetLastUpdate and
	/// HasRecord rely on.
	/// </summary>
	public DdbItem GetItem(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		string key = LeaderboardHelper.Key(productId, mode, difficulty, isThapsterMode);
		return ddbTable.GetItem(AccountPortal.CurrentAccountID, key);
	}
	public string GetLastUpdate(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		DdbItem item = GetItem(isThapsterMode, productId, mode, difficulty);
		return (item != null ? item.GetAttribute("LastUpdate") : null);
	}
	public bool HasRecord(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		DdbItem item = GetItem(isThapsterMode, productId, mode, difficulty);
		return (item != null);
	}
	public int GetBestScore(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		int? score = GetRecord(isThapsterMode, productId, mode, difficulty, "BestScore");
		// A result of 0 covers both no record and an unparsable value; the nullable variants tell
		// them apart.
		return (score.HasValue ? score.Value : 0);
	}
	public int GetBestCombo(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		int? combo = GetRecord(isThapsterMode, productId, mode, difficulty, "BestCombo");
		return (combo.HasValue ? combo.Value : 0);
	}
	public int GetBestPerfect(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		int? perfect = GetRecord(isThapsterMode, productId, mode, difficulty, "BestPerfect");
		return (perfect.HasValue ? perfect.Value : 0);
	}

	public int? GetBestScoreNullable(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		return GetRecord(isThapsterMode, productId, mode, difficulty, "BestScore");
	}
	public int? GetBestComboNullable(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		return GetRecord(isThapsterMode, productId, mode, difficulty, "BestCombo");
	}
	public int? GetBestPerfectNullable(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		return GetRecord(isThapsterMode, productId, mode, difficulty, "BestPerfect");
	}

	public int GetClearCount(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		return GetTrophyCount(TrophyType.Clear, isThapsterMode, productId, mode, difficulty);
	}
	public int GetAllComboCount(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		return GetTrophyCount(TrophyType.AllCombo, isThapsterMode, productId, mode, difficulty);
	}
	public int GetAllPerfectOrThapsterCount(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty) 
	{
		return GetTrophyCount(TrophyType.AllPerfectOrThapster, isThapsterMode, productId, mode, difficulty);
	}

	/// <summary>
	/// The value is parsed with Int32.TryParse, so text such as "12x" or a number beyond int range
	/// yields null.
	/// </summary>
	int? GetRecord(bool isThapsterMode,
	               string productId, Lane mode, Difficulty difficulty,
	               string attributeName)
	{
		string key = LeaderboardHelper.Key(productId, mode, difficulty, isThapsterMode);

		DdbItem item = ddbTable.GetItem(AccountPortal.CurrentAccountID, key);
		if (item == null)
		{
			return null;
		}

		string val = item.GetAttribute(attributeName);
		if (!string.IsNullOrEmpty(val))
		{
			int value;
			if (Int32.TryParse(val, out value))
			{
				return value;
			}
			
			return null;
		}

		return null;
	}

	public float? GetBestAccuracy(bool isThapsterMode,
	                              string productId, Lane mode, Difficulty difficulty)
	{
		string key = LeaderboardHelper.Key(productId, mode, difficulty, isThapsterMode);
		
		DdbItem item = ddbTable.GetItem(AccountPortal.CurrentAccountID, key);
		if (item == null)
		{
			return null;
		}
		
		string val = item.GetAttribute("BestAccuracy");
		if (!string.IsNullOrEmpty(val))
		{
			float value;
			// Invariant culture makes "0.95" parse the same on every device locale; "0,95" fails
			// under NumberStyles.Float and yields null.
			if (float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			
			return null;
		}
		
		return null;
	}

	int GetTrophyCount(TrophyType trophyType,
	                   bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
	{
		string key = LeaderboardHelper.Key(productId, mode, difficulty, isThapsterMode);

		DdbItem item = ddbTable.GetItem(AccountPortal.CurrentAccountID, key);
		if (item == null)
		{
			return 0;
		}

		// The combined type is resolved to a concrete attribute by mode: thapster mode reads
		// "AllThapster" and other modes read "AllPerfect".
		if (trophyType == TrophyType.AllPerfectOrThapster)
		{
			if (isThapsterMode)
			{
				trophyType = TrophyType.AllThapster;
			}
			else
			{
				trophyType = TrophyType.AllPerfect;
			}
		}

		// The attribute name is the enum member's name, so renaming a TrophyType member changes
		// which attribute is read.
		string val = item.GetAttribute(trophyType.ToString());
		if (!string.IsNullOrEmpty(val))
		{
			int value;
			if (Int32.TryParse(val, out value))
			{
				return value;
			}
			
			// An attribute that is present but unparsable gives 0 and skips the fallback below.
			return 0;
		}

		// fallback to calculation if attribute not found
		if (trophyType == TrophyType.Clear)
		{
			// An existing record with no Clear attribute counts as one clear.
			return 1;
		}
		else if (trophyType == TrophyType.AllCombo)
		{
			if (TrophyHelper.IsAllCombo(isThapsterMode, productId, mode, difficulty))
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
		else if (trophyType == TrophyType.AllPerfect ||
		         trophyType == TrophyType.AllThapster ||
		         trophyType == TrophyType.AllPerfectOrThapster)
		{
			// Without a stored count, TrophyHelper decides between 0 and 1.
			if (TrophyHelper.IsAllPerfectOrThapster(isThapsterMode, productId, mode, difficulty))
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		return 0;
	}

	public void SetRecordLocal(string scoresVersion,
	                           Dictionary<string, object> json)
	{
		// An empty version leaves the cache untouched.
		if (string.IsNullOrEmpty(scoresVersion))
		{
			return;
		}
		
		// append record to existing cache
		if (ddbTable.AppendResult(json, "newScoreRecord", false) >= 0)
		{
			// The version is updated and the cache saved only when AppendResult returns a
			// non-negative value, so a failed append changes neither.
			recordedTableVersion = scoresVersion;
			SaveCacheFile();
		}
	}
}
