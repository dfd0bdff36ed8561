/*
 * Holds the trophy list's sort order and its mode and difficulty filters, and pushes them to
 * listener components. Awake builds one compare entry per TrophySetCompareType except None. It
 * also picks the most-played mode and difficulty from the stored scores in the active leaderboard
 * pool as the starting filters, and Start shows them on the buttons. The toggle callbacks and
 * ChangeCompareType update this state, then SendToAllListeners hands the current entry array, mode
 * and difficulty to each listener that implements IProfileTrophiesSortAndFilter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ProfileTrophiesSortAndFilter : MonoBehaviour
{
	public MonoBehaviour[] listeners;
	
	List<TrophySetCompareEntry> compareEntries = new List<TrophySetCompareEntry>();
	/// <summary>
	/// Array copy of compareEntries that is passed to listeners; it is rebuilt after every reorder.
	/// </summary>
	TrophySetCompareEntry[] compareEntriesArray;

	public ProfileTrophiesFilterButton_Mode filterMode;
	public ProfileTrophiesFilterButton_Difficulty filterDifficulty;
	public ProfileTrophiesSortButtonTable sortTable;

	GamePlayMode tempFilterGamePlayMode;
	Difficulty tempFilterDifficulty;

		/* 정렬 및 필터 */
	
	void Awake()
	{
		TrophySetCompareType[] typeArray = Enum.GetValues(typeof(TrophySetCompareType)) as TrophySetCompareType[];
		foreach(TrophySetCompareType type in typeArray)
		{
			if(type == TrophySetCompareType.None) continue;
			compareEntries.Add(new TrophySetCompareEntry(){ compareType = type });
		}
		compareEntriesArray = compareEntries.ToArray();

		var ditems = AccountScoresTable.Instance.ddbTable.Items;
		var countD = new int[Enum.GetValues(typeof(Difficulty)).Length];
		var countM = new int[Enum.GetValues(typeof(GamePlayMode)).Length];
		
		foreach (var item in ditems) {
			GamePlayMode gameMode;
			string productID;
			Lane lane;
			Difficulty difficulty;
			string poolID;
			LeaderboardHelper.ParseKey(item.GetRangeKey(), out gameMode, out productID, out lane, out difficulty, out poolID);
			
			if (poolID != AppRegionMeta.Active.leaderboardPoolId)
				continue;
			
			++countD[(int)difficulty];
			++countM[(int)gameMode];
		}
		int maxDiff = 0;
		int maxMode = 0;
		// On a tie the lower index is kept, since only a strictly larger count moves the choice.
		for(int i = 1; i < countD.Length; ++i)
		{
			if(countD[i] > countD[maxDiff]) maxDiff = i;
		}
		for(int i = 1; i < countM.Length; ++i) // mode=0 none이라서 1부터 시작
		{
			if(countM[i] > countM[maxMode]) maxMode = i;
		}
		tempFilterGamePlayMode = (GamePlayMode)maxMode;
		tempFilterDifficulty = (Difficulty)maxDiff;
		
	}


	void Start()
	{
		filterMode.gameObject.SetActive(false);
		filterDifficulty.Set(tempFilterDifficulty);
		sortTable.Set(compareEntriesArray[0].compareType);
		sortTable.Set(tempFilterGamePlayMode, tempFilterDifficulty);
	}

	public void SendToAllListeners()
	{
		foreach(var listener in listeners)
		{
			// Listeners that do not implement the interface are skipped.
			if(listener is IProfileTrophiesSortAndFilter) {
				(listener as IProfileTrophiesSortAndFilter).SortAndFilter(compareEntriesArray, tempFilterGamePlayMode, tempFilterDifficulty);
			}
		}
	}

	
	void Callback_ToggleModeFilter()
	{		
		int index = (int)tempFilterGamePlayMode;
		// Steps to the next mode and wraps to 0 after the last value.
		index += 1; index %= Enum.GetValues (typeof(GamePlayMode)).Length;
		tempFilterGamePlayMode = (GamePlayMode)index;
		
		filterMode.Set(tempFilterGamePlayMode);
		sortTable.Set(tempFilterGamePlayMode, tempFilterDifficulty);
		SendToAllListeners();
	}

	void Callback_ToggleDifficultyFilter()
	{		
		tempFilterDifficulty = TheGame.GetNextDifficulty(tempFilterDifficulty);
		
		filterDifficulty.Set(tempFilterDifficulty);
		sortTable.Set(tempFilterGamePlayMode, tempFilterDifficulty);
		SendToAllListeners();
	}
	
	public void ChangeCompareType(TrophySetCompareType compareType)
	{
		int indexFind = 0;
		TrophySetCompareEntry temp = new TrophySetCompareEntry();
		
		for(int i = 0; i < compareEntries.Count; i++)
		{
			var v = compareEntries[i];
			if(v.compareType == compareType)
			{
				indexFind = i;
				temp = compareEntries[i];
			}
		}
		
		// Choosing the type already at the front flips its direction by bumping sortIndex (0 to 1
		// reverses, 1 to 2 restores). Any other type moves to the front with sortIndex 0 and
		// becomes the primary sort key.
		if(indexFind == 0)
		{
			temp.sortIndex += 1;
		}
		else
		{
			temp.sortIndex = 0;
		}
		
		compareEntries.RemoveAt(indexFind);
		compareEntries.Insert(0, temp);
		
		compareEntriesArray = compareEntries.ToArray();
		
		SendToAllListeners();
	}
}
