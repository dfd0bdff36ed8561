/*
 * Builds and pages the grid of trophy entries on the profile screen. Set clears the grid, sorts
 * the incoming metas by rank and queues them. Update then creates ten widgets per frame and shows
 * a progress count. Once the queue is empty it names each widget by its index, activates those
 * matching the most-played difficulty outside Thapster mode, and shows the filter and summary
 * panels. currentActive holds the filtered widgets; SortAndFilter rebuilds it, and ReloadPageItem
 * shows only the slice for currentPage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ProfileTrophiesSetTable : MonoBehaviour, IProfileTrophiesSortAndFilter
{
	public ProfileTrophiesSet profileTrophiesSet_prefab;
	public UIDraggableCamera draggableCamera;
	public GameObject loadingTrophyLabel;
	public GameObject filterAndSortRoot;
	public GameObject summaryRoot;

	/// <summary>
	/// Widgets per page; with 18, page 2 shows the active widgets at positions 18 to 35.
	/// </summary>
	int itemPerPage = 18;
	int currentPage = 1;

	public UILabel pageLabel;

	UILabel loadingLabel;
	string defaultLoadingText;


	UITable table;

	List<ProfileTrophiesSet> widgets = new List<ProfileTrophiesSet>();
	/// <summary>
	/// Widgets that pass the current filter, in display order; null until loading starts or a
	/// filter arrives.
	/// </summary>
	List<ProfileTrophiesSet> currentActive;
	
	private enum Layout
	{
		Wide,
		Narrow
	}
	Layout layout;
	
	const float widgetStartSize = 250f;
	const float widgetExpand = 0.85f; //210508 offset처리.
	
	void Awake()
	{
		// An aspect ratio of at least 1.5 counts as wide: 1920x1080 gives 1.78 (Wide), 1024x768
		// gives 1.33 (Narrow).
		layout = (float)Screen.width/(float)Screen.height >= 1.5f ? Layout.Wide : Layout.Narrow;		
		table = gameObject.GetComponent<UITable>();
		table.columns = 3;
		
		// 212.5 equals 250 times the 0.85 scale given to narrow widgets, so the row width matches
		// the scaled items.
		float widgetSize = layout == Layout.Narrow ? 212.5f : widgetStartSize;
		float totalWidth = widgetSize*table.columns;
		// Shifts the table left by half a row so the three columns sit centered: a wide layout is
		// 750 across, giving x = -375.
		var lp = table.transform.localPosition; lp.x = -totalWidth/2; //210509 [0/2] offset 수정
		table.transform.localPosition = lp;
		
		ResetCamera();
	}
	
	/// <summary>
	/// Counts the stored scores per difficulty, skipping scores from any other leaderboard pool,
	/// and returns the difficulty with the highest count. On a tie the lower enum value wins,
	/// because only a strictly larger count replaces the leader.
	/// </summary>
	Difficulty FindTheMostDifficultyPlay() {
		var ditems = AccountScoresTable.Instance.ddbTable.Items;
		var count = new int[Enum.GetValues(typeof(Difficulty)).Length];
		
		foreach (var item in ditems)
		{
			GamePlayMode gameMode;
			string productID;
			Lane lane;
			Difficulty difficulty;
			string poolID;
			LeaderboardHelper.ParseKey(item.GetRangeKey(), out gameMode, out productID, out lane, out difficulty, out poolID);
			
			if (poolID != AppRegionMeta.Active.leaderboardPoolId)
				continue;
			
			++count[(int)difficulty];
		}
		int maxIndex = 0;
		for(int i = 1; i < count.Length; ++i)
		{
			if(count[i] > count[maxIndex]) {
				maxIndex = i;
			}
		}
		return (Difficulty)maxIndex;
	}
	
	public void Clear()
	{
		if(addingQueue != null) addingQueue.Clear();
		
		foreach(var w in widgets)
		{
			// Objects are destroyed at once rather than at the end of the frame, and
			// table.children is cleared below as well.
			DestroyImmediate( w.gameObject );
		}
		
		widgets.Clear();
		if(currentActive != null) currentActive.Clear();
		table.children.Clear();
	}

	public void Reposition()
	{
		table.Reposition();
	}

	public void Set(List<TrophySetMeta> trophySetMeta) {
		Clear();

		// Non-empty data shows the loading label and hides the filter and summary panels until
		// Update finishes; empty data shows them straight away because nothing will load.
		loadingTrophyLabel.SetActive(trophySetMeta.Count > 0); //210120
		filterAndSortRoot.SetActive(trophySetMeta.Count == 0); //210120
		summaryRoot.SetActive(trophySetMeta.Count == 0); //210120

		addingQueue = new Queue<TrophySetMeta>();
		// Sorted by rank before queuing, so widgets are created in rank order.
		trophySetMeta.Sort((a,b)=>a.rank.CompareTo(b.rank));

		for(int i = 0; i< trophySetMeta.Count; i++)
		{
			addingQueue.Enqueue(trophySetMeta[i]);
		}
		
		// Total count, kept for the loading progress text.
		dataCount = addingQueue.Count;
	}
	
	float delay = 0f; // 딜레이는 오히려 로딩 시간을 늘리기 때문에 의미가 없다.
	void Add(TrophySetMeta e)
	{
		// Each widget starts inactive; Update or ReloadPageItem decides which ones appear.
		var ui = Instantiate(profileTrophiesSet_prefab) as ProfileTrophiesSet;
		ui.gameObject.transform.parent = table.transform;
		ui.gameObject.transform.localPosition = Vector3.zero;
		
		Vector3 s = Vector3.one;
		// The narrow layout scales widgets to 0.85, matching the 212.5 column width used in Awake.
		if(layout == Layout.Narrow) s *= widgetExpand;
		ui.gameObject.transform.localScale = s;

		ui.dragCamera.draggableCamera = draggableCamera;
		ui.Set(e);
		ui.gameObject.SetActive(false);

		widgets.Add(ui);
	}

	void ReloadPageItem()
	{
		if(currentActive == null) return;

		int count = 0;
		// When the filter matches nothing, every widget is hidden and no page shows any items.
		if(currentActive.Count == 0 && widgets != null)
		{
			foreach(var w in widgets)
			{
				w.gameObject.SetActive(false);
				count++;
			}
		}
		else
		{
			foreach(var w in currentActive)
			{
				// A widget is visible when its position falls in the range
				// [(currentPage-1)*itemPerPage, currentPage*itemPerPage).
				w.gameObject.SetActive(count >= (currentPage-1)*itemPerPage && count < (currentPage-1)*itemPerPage+itemPerPage);
				count++;
			}
		}
		table.Reposition ();
		ResetCamera();
		
		// 40 active widgets at 18 per page gives ceil(2.22) = 3; zero active widgets gives 0,
		// which is shown as 1.
		int totalPage = Mathf.CeilToInt(currentActive.Count / (float)itemPerPage);
		if(totalPage <= 0) totalPage = 1;
		pageLabel.text = currentPage + "/" + totalPage;
	}

	public void BackPage()
	{
		if(currentPage <= 1) return;
		currentPage--;
		ReloadPageItem();
	}

	public void NextPage()
	{
		// Uses the same page count as ReloadPageItem and stays put on the last page.
		int totalPage = Mathf.CeilToInt(currentActive.Count / (float)itemPerPage);
		if(currentPage >= totalPage) return;
		currentPage++;
		ReloadPageItem();
	}

	
	Queue<TrophySetMeta> addingQueue; int dataCount;
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.LeftArrow))
		{
			BackPage();
		}
		if(Input.GetKeyDown(KeyCode.RightArrow))
		{
			NextPage();
		}
		// The up and down arrows change the page size at runtime and redraw the page.
		if(Input.GetKeyDown(KeyCode.UpArrow))
		{
			itemPerPage++;
			ReloadPageItem();
		}
		if(Input.GetKeyDown(KeyCode.DownArrow))
		{
			itemPerPage--;
			ReloadPageItem();
		}
		
		if(addingQueue != null)
		{
			if(delay <= 0f)
			{
				if(addingQueue.Count > 0)
				{
					if(currentActive == null) currentActive = new List<ProfileTrophiesSet>();
					// Creating ten widgets per frame spreads the work over several frames; 45
					// entries take five frames.
					for(int i = 0 ; i < 10; i++)
					{
						if(addingQueue.Count <= 0) break;
						Add(addingQueue.Dequeue());
					}
					if(loadingLabel == null) loadingLabel = loadingTrophyLabel.GetComponent<UILabel>();
					if(defaultLoadingText == null) defaultLoadingText = loadingLabel.text;
					// Shows progress as the original label text followed by [created | total].
					loadingLabel.text = defaultLoadingText + "[" + widgets.Count + " | " + dataCount + "]";

					if(addingQueue.Count == 0)
					{
						int index = 0; //210105
						foreach(var w in widgets)
						{
							// Zero-padded index names such as 00000 and 00001 sort alphabetically
							// in the same order as numerically.
							w.gameObject.name = index.ToString("00000");
							index++;

							ProfileTrophiesSet pTrophiesSet = w.GetComponent<ProfileTrophiesSet>();
							// Initial filter: only non-Thapster entries at the most-played
							// difficulty are listed, and FindTheMostDifficultyPlay is evaluated
							// again for each widget.
							if(pTrophiesSet.meta.difficulty == FindTheMostDifficultyPlay() && pTrophiesSet.meta.isThapsterMode == false) {
								w.gameObject.SetActive(true);
								currentActive.Add(w);
							}
						}

						table.Reposition();

						ResetCamera();
						
						loadingTrophyLabel.SetActive(false);
						filterAndSortRoot.SetActive(true);	//210120
						summaryRoot.SetActive(true);
						ReloadPageItem();
					}
				}
			}
			else
			{
				delay -= Time.fixedDeltaTime;
			}
		}
	}

	public void ResetCamera()
	{
		// Puts the draggable camera back at y = -87 and sets its momentum to (0, -1).
		var lp = draggableCamera.transform.localPosition; lp.y = -87f;
		draggableCamera.transform.localPosition = lp;
		
		draggableCamera.currentMomentum = Vector2.up * -1.0f;
	}
	
	/* 정렬 및 필터 */
	TrophySetCompareEntry[] tempCompareEntriesArray;
	public void SortAndFilter(TrophySetCompareEntry[] compareEntriesArray, GamePlayMode mode, Difficulty difficulty)
	{
		// Stored for SortLogic, which List.Sort calls with only the two widgets as arguments.
		tempCompareEntriesArray = compareEntriesArray;
		
		// 전체 오브젝트 off
		if(currentActive != null)
		{
			foreach(var e in currentActive)
			{
				if(e != null) e.gameObject.SetActive(false);
			}
			currentActive.Clear();
		}
		else {
			currentActive = new List<ProfileTrophiesSet>();
		}
			
		// Sorts every widget, not just the filtered ones, then renames them by their new position
		// so the names follow the sorted order.
		widgets.Sort(SortLogic);
		
		for(int i = 0; i < widgets.Count; i++)
		{
			widgets[i].gameObject.name = i.ToString("00000");
			// Unavailable acts as a wildcard for mode or difficulty; a widget must pass both tests
			// to be shown and added to currentActive.
			widgets[i].gameObject.SetActive(
				(mode == GamePlayMode.Unavailable || mode == widgets[i].meta.mode) && (difficulty == Difficulty.Unavailable || difficulty == widgets[i].meta.difficulty));
			if(mode == GamePlayMode.Unavailable || mode == widgets[i].meta.mode) {
				if(difficulty == Difficulty.Unavailable || difficulty == widgets[i].meta.difficulty) {
					currentActive.Add(widgets[i]);
				}
			}
		}
		table.Reposition();
		ResetCamera();

		// Any new sort or filter returns to page 1.
		currentPage = 1;
		ReloadPageItem();
	}

	int SortLogic(ProfileTrophiesSet a, ProfileTrophiesSet b) 
	{
		// Compare entries are applied in order, and the first one giving a non-zero result
		// decides, so later entries only break ties.
		for(int i = 0; i < tempCompareEntriesArray.Length; i++) {
			var r = Compare (ref a.meta, ref b.meta, ref tempCompareEntriesArray [i]);
			if (r != 0) return r;
		}
		return 0;
	}
	/// <summary>
	/// An even sortIndex keeps the natural order and an odd one reverses it. Rank ascends at 0 and
	/// descends at 1, while Recent puts the latest lastUpdate first at 0.
	/// </summary>
	int Compare(ref TrophySetMeta a, ref TrophySetMeta b, ref TrophySetCompareEntry c) { int sign = c.sortIndex % 2 == 0 ? 1 : -1;
		switch(c.compareType) {
		// All-combo and all-perfect always put true before false and ignore the sign.
		case TrophySetCompareType.AllCombo: return b.allCombo.CompareTo(a.allCombo);
		case TrophySetCompareType.AllPerfect: return b.allPerfect.CompareTo(a.allPerfect);
		case TrophySetCompareType.Name: return SongSorter.ThaiNameSorting(a.name, b.name) * sign;
		case TrophySetCompareType.Rank: return (a.rank).CompareTo(b.rank) * sign;
		case TrophySetCompareType.Recent: return b.lastUpdate.CompareTo(a.lastUpdate) * sign;
		default: return 0;
		}
	}
}
