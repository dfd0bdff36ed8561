/*
 * Turns trophy types into localized labels and builds ids for all-trophy achievements. It decides
 * trophy conditions by comparing an account's best recorded values for a song, lane and difficulty
 * with the song's maximum figures from the products table. Each check returns false when the
 * account has no record for that combination.
 */
using UnityEngine;

public static class TrophyHelper
{
	public static string GetTrophyDisplayName(TrophyType trophyType)
	{
		// Gives the same strings as GetDescription; an unlisted type returns null.
		switch(trophyType)
		{
		case TrophyType.Clear:
			return Locale.Strings.trophy_clear;
		case TrophyType.AllCombo:
			return Locale.Strings.trophy_allCombo;
		case TrophyType.AllPerfect:
			return Locale.Strings.trophy_allPerfect;
		case TrophyType.AllThapster:
			return Locale.Strings.trophy_allThapster;
		case TrophyType.AllPerfectOrThapster:
			// The label follows the global TheGame.IsThapsterMode flag, not a parameter.
			return TheGame.IsThapsterMode ? Locale.Strings.trophy_allThapster : Locale.Strings.trophy_allPerfect;
		}
		return null;
	}
	public static string GetDescription(TrophyType trophyType)
	{
		switch(trophyType)
		{
		case TrophyType.Clear:
			return Locale.Strings.trophy_clear;
		case TrophyType.AllCombo:
			return Locale.Strings.trophy_allCombo;
		case TrophyType.AllPerfect:
			return Locale.Strings.trophy_allPerfect;
		case TrophyType.AllThapster:
			return Locale.Strings.trophy_allThapster;
		case TrophyType.AllPerfectOrThapster:
			return TheGame.IsThapsterMode ? Locale.Strings.trophy_allThapster : Locale.Strings.trophy_allPerfect;
		}
		return null;
	}

	public static string GetAllTrophyAchievementIdAccount(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty)
	{
		string achievementID = "AllTrophy";

		if(isThapsterMode)
		{
			achievementID += "_TM";
		}
		else
		{
			achievementID += "_SD";
		}
		// Yields ids like "AllTrophy_TM_<difficulty name>_<productId>" in thapster mode, or _SD in
		// its place otherwise.
		achievementID += "_" + GameModeKeys.GetDifficultyName(difficulty);
		
		achievementID += "_" + productId;
		
		return achievementID;
	}

	public static string GetAllTrophyAchievementIdBase(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty)
	{
		string achievementID = "AllTrophy";
		
		if(isThapsterMode)
		{
			achievementID += "_TM";
		}
		else
		{
			achievementID += "_SD";
		}
		// The id ends with the song's star count instead of its id, so all songs with equal stars
		// in the same mode share this id.
		achievementID += "_" + ProductsTable.Instance.GetStars(productId, lane, difficulty);
		
		return achievementID;
	}
	
	public static bool IsAllTrophy(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty)
	{
		// An all trophy is the same condition as all perfect-or-thapster.
		return IsAllPerfectOrThapster(isThapsterMode, productId, lane, difficulty);
	}
	
	public static bool IsAllCombo(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty)
	{
		if(!AccountScoresTable.Instance.HasRecord(isThapsterMode, productId, lane, difficulty))
			return false;
		var bestCombo = AccountScoresTable.Instance.GetBestComboNullable(isThapsterMode, productId, lane, difficulty);
		if(bestCombo == null)
			return false;
		MaxScoreInfoCompact maxScoreInfo = ProductsTable.Instance.GetMaxScore(productId, lane, difficulty);
		// Uses exact equality: the best combo must reach TM_MaxCombo in thapster mode or MaxCombo
		// otherwise.
		if(isThapsterMode)
			return bestCombo.Value == maxScoreInfo.TM_MaxCombo;
		return bestCombo.Value == maxScoreInfo.MaxCombo;
	}
	
	public static bool IsAllPerfectOrThapster(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty)
	{
		if(!AccountScoresTable.Instance.HasRecord(isThapsterMode, productId, lane, difficulty))
			return false;
		var bestPerfect = AccountScoresTable.Instance.GetBestPerfectNullable(isThapsterMode, productId, lane, difficulty);
		if(bestPerfect == null)
			return false;
		MaxScoreInfoCompact maxScoreInfo = ProductsTable.Instance.GetMaxScore(productId, lane, difficulty);
		// The best perfect count must equal the maximum combo for the mode, the same target used
		// for all-combo.
		if(isThapsterMode)
			return bestPerfect.Value == maxScoreInfo.TM_MaxCombo;
		return bestPerfect.Value == maxScoreInfo.MaxCombo;
	}
	
	public static bool IsCleared(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty, out HitEval.Rank rank)
	{
		if(!AccountScoresTable.Instance.HasRecord(isThapsterMode, productId, lane, difficulty))
		{
			rank = HitEval.Rank.None;
			return false;
		}
		var bestAccuracy = AccountScoresTable.Instance.GetBestAccuracy(isThapsterMode, productId, lane, difficulty);
		// A record without accuracy still counts as cleared, with rank F.
		if(bestAccuracy == null)
		{
			rank = HitEval.Rank.F;
			return true;
		}
		// Otherwise the rank comes from the best accuracy.
		rank = HitEval.EvalRecord.GetRank(bestAccuracy.Value);
		return true;
	}
}
