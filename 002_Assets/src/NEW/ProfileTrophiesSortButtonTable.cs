/*
 * Shows the current sort key and filter of the trophy set list and, on each click, moves to the
 * next sort key and passes it to sortAndFilter.
 */
using UnityEngine;
using System;

// The sort button of the trophy sets (each click sorts by the next key) and the filter in use.
public class ProfileTrophiesSortButtonTable : MonoBehaviour
{
	public ProfileTrophiesSortAndFilter sortAndFilter;
	public UILabel sortLabel;
	public UILabel filterLabel;

	TrophySetCompareType current;

	public void Set(TrophySetCompareType compareType)
	{
		current = compareType;
		sortLabel.text = Locale.Strings.TrophyScreen_sort + " : " + GetName(compareType);
	}

	public void Set(GamePlayMode mode, Difficulty difficulty)
	{
		string modeName = mode == GamePlayMode.Standard ? Locale.Strings.HomeScreen_standard
			: mode == GamePlayMode.Thapster ? Locale.Strings.HomeScreen_thapster : Locale.Strings.HomeScreen_all;
		filterLabel.text = modeName + " / " + GameModeKeys.GetDifficultyName(difficulty);
	}

	void Callback_Sort()
	{
		int count = Enum.GetValues(typeof(TrophySetCompareType)).Length;
		// Cycles through 1..count-1 and never lands on 0, assuming the values run from 0 to
		// count-1. With six values, 5 goes to 5 % 5 + 1 = 1, 0 goes to 1, and 2 goes to 3.
		var next = (TrophySetCompareType)((int)current % (count - 1) + 1);
		sortAndFilter.ChangeCompareType(next);
		Set(next);
	}

	static string GetName(TrophySetCompareType compareType)
	{
		switch (compareType)
		{
			case TrophySetCompareType.AllCombo:
				return Locale.Strings.trophySetCompareType_allCombo;
			case TrophySetCompareType.AllPerfect:
				// The same sort key is labelled "all Thapster" while Thapster mode is on.
				return TheGame.IsThapsterMode ? Locale.Strings.trophySetCompareType_allThapster : Locale.Strings.trophySetCompareType_allPerfect;
			case TrophySetCompareType.Name:
				return Locale.Strings.trophySetCompareType_name;
			case TrophySetCompareType.Rank:
				return Locale.Strings.trophySetCompareType_rank;
			case TrophySetCompareType.Recent:
				return Locale.Strings.trophySetCompareType_recent;
			default:
				return Locale.Strings.trophySetCompareType_none;
		}
	}
}
