using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// The profile scene: its tabs, the trophy sets of the songs the account has played, and back to where it was opened.
public class ProfileScreen : MonoBehaviour
{
	// The scene to go back to (else the home screen).
	public static string overrideBackScreen;

	public ProfileScreenTabItem[] tabItems;
	public GameObject[] tabRoots;
	public ProfileTrophiesSetTable trophiesSetTable;

	public ProfileScreenTab CurrentTab { get; private set; }

	void Start()
	{
		HardwareBack.Register(Back);
		trophiesSetTable.Set(CreateTrophySetMetas());
		ChangeTab(ProfileScreenTab.Songs);
	}

	void OnDestroy()
	{
		HardwareBack.Unregister(Back);
	}

	public void ChangeTab(ProfileScreenTab tab)
	{
		CurrentTab = tab;
		foreach (var item in tabItems)
		{
			item.Toggle(item.tab == tab);
		}
		for (int i = 0; i < tabRoots.Length; i++)
		{
			tabRoots[i].SetActive(i == (int)tab);
		}
	}

	void Back()
	{
		string screen = string.IsNullOrEmpty(overrideBackScreen) ? typeof(HomeScreen).Name : overrideBackScreen;
		overrideBackScreen = null;
		SceneManager.LoadScene(screen);
	}

	// One set per song, mode, lanes and difficulty the account has a score for in the region's leaderboard pool.
	public static List<TrophySetMeta> CreateTrophySetMetas()
	{
		var result = new List<TrophySetMeta>();
		foreach (var item in AccountScoresTable.Instance.ddbTable.Items)
		{
			var meta = new TrophySetMeta();
			string poolId;
			if (!LeaderboardHelper.ParseKey(item.GetRangeKey(), out meta.mode, out meta.productId, out meta.lanes, out meta.difficulty, out poolId)
				|| poolId != AppRegionMeta.Active.leaderboardPoolId)
			{
				continue;
			}
			bool tm = meta.isThapsterMode;
			meta.name = ProductsTable.Instance.GetDisplayName(meta.productId);
			meta.lastUpdate = item.GetAttribute("LastUpdate");
			meta.cleared = TrophyHelper.IsCleared(tm, meta.productId, meta.lanes, meta.difficulty, out meta.rank);
			meta.allCombo = TrophyHelper.IsAllCombo(tm, meta.productId, meta.lanes, meta.difficulty);
			bool allPerfectOrThapster = TrophyHelper.IsAllPerfectOrThapster(tm, meta.productId, meta.lanes, meta.difficulty);
			meta.allPerfect = allPerfectOrThapster && !tm;
			meta.allThapter = allPerfectOrThapster && tm;
			meta.accountAchievemntID = TrophyHelper.GetAllTrophyAchievementIdAccount(tm, meta.productId, meta.lanes, meta.difficulty);
			meta.achievemntID = TrophyHelper.GetAllTrophyAchievementIdBase(tm, meta.productId, meta.lanes, meta.difficulty);
			meta.claimedReward = AccountAchievementsTable.Instance.IsCompleted(meta.accountAchievemntID);
			meta.Validate();
			result.Add(meta);
		}
		return result;
	}
}
