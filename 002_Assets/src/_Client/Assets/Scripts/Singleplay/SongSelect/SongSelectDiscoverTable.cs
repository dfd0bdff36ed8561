/*
 * Builds the vertically stacked discover table of song rows. It adds a new-release row, a
 * top-chart row, one row for each region tab that enables it, and a coming-soon row, each filled
 * with product ids from SongFilterer and ordered by SongSorter. Setup must run before RefreshUI,
 * because it creates rowList, and it hands the coming-soon row's line sprite back through its out
 * parameter. Each row gets a see-more button only when the tab manager has a matching tab, plus a
 * pregame close action that resets the song select screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class SongSelectDiscoverTable : MonoBehaviour {
    public SongFilterTabManager songFilterTabManager;
    public SongSelectDiscoverRow row_prefab;
    public UITable table;
    public UIDraggableCamera dragCamera;
    public SongSelectScreen songSelectScreen;

	/// <summary>
	/// Filled by Setup in display order; RefreshUI walks it, so it needs Setup to have run first.
	/// </summary>
	public List<SongSelectDiscoverRow> rowList { get; private set; }

    /// <summary>
    /// Runs every frame and puts any horizontal drift of the drag camera back to x = 0, so the
    /// table only scrolls vertically; nothing is written when x is already zero.
    /// </summary>
    private void Update() {
        if(dragCamera.transform.localPosition.x != 0) {
            Vector3 newPos = dragCamera.transform.localPosition;
            newPos.x = 0;
            dragCamera.transform.localPosition = newPos;
        }
    }

    public void RefreshUI() {
        // Delegates to each row's own refresh, in the order the rows were created.
        foreach(SongSelectDiscoverRow row in rowList) {
            row.RefreshUI();
        }
    }

    /// <summary>
    /// The coming-soon block always runs, so the out parameter is always assigned. Rows join the
    /// table in the order of the regions below.
    /// </summary>
    public void Setup(out UISprite rightBottomSprite) {
        // Each call starts a fresh list.
        rowList = new List<SongSelectDiscoverRow>();

        #region New Release
        {
            SongSelectDiscoverRow row = CreateNewRow();
            row.SetHeader(Locale.Strings.songSelectScreenSection_newRelease, null);
            row.AddItems(CreateNewReleaseList());
            // New releases link to the All tab rather than to a tab of their own.
            AddSeeMore(row, SongFilter.All, null);

            rowList.Add(row);
        }
        #endregion

        #region Top Chart
        {
            SongSelectDiscoverRow row = CreateNewRow();

            string filterName, titlePrefix, title, icon;
            // The header prefix, title and icon all come from the filter's metadata.
            SongFilterer.GetFilterMeta(SongFilter.TopChart, out filterName, out titlePrefix, out title, out icon);
            row.SetHeader(titlePrefix, title);
            row.SetIcon(icon);

            row.AddItems(CreateTopChartList());
            AddSeeMore(row, SongFilter.TopChart, null);

            rowList.Add(row);
        }
        #endregion

        #region Tabs
        // Tab order comes from the active region; tabs with discoverRowEnabled false are skipped,
        // so this loop can add no rows.
        List<SongFilterTabMeta> tabList = AppRegionMeta.Active.GetSongFilterTabs();
        UISprite lastjoySprite = null;
        foreach(SongFilterTabMeta tab in tabList) {
            if(tab.discoverRowEnabled == false) {
                continue;
            }
            SongSelectDiscoverRow row = CreateNewRow();

            row.SetHeader(tab.name, tab.description);
            row.AddItems(CreateCustomList(tab));
            row.songFilter = SongFilter.CustomTags;

            string customTagsName = tab.filterName;
            // The tab's filterName is the key the tab manager uses, both to check that the
            // custom-tag tab exists and to open it.
            AddSeeMore(row, SongFilter.CustomTags, customTagsName);
            lastjoySprite = row.line;

            rowList.Add(row);
        }
        #endregion

        #region Coming Soon
        {
            SongSelectDiscoverRow row = CreateNewRow();

            row.songFilter = SongFilter.ComingSoon;
            row.SetHeader(Locale.Strings.productComingSoon, null);
            row.AddItems(CreateComingSoonList());
            AddSeeMore(row, SongFilter.ComingSoon, null);

            rowList.Add(row);
            // The coming-soon row is added last, so its line sprite is the bottom-most one, and
            // that is what the caller receives.
            rightBottomSprite = row.line;
        }
        #endregion
        // One reposition request after every row is parented, so the table lays out all rows
        // together.
        table.repositionNow = true;
    }

    /// <summary>
    /// If a tab exists, the button logs a "view more" event and switches to that tab. Otherwise the
    /// button, its text and its item are all hidden, so the row shows no see-more control.
    /// </summary>
    private void AddSeeMore(SongSelectDiscoverRow row, SongFilter filter, string customTagsName) {
        if(songFilterTabManager.IsTabExist(filter, customTagsName)) {
            row.SetupSeeMoreButton(() => {
                MeldaniaAnalyticsTagManager.TrackEventSongSelectionViewMore("view more", customTagsName);
                songFilterTabManager.OnTabClick(filter, customTagsName);
            });
        } else {
            row.seeMoreButton.SetActive(false);
            row.seeMoreText.gameObject.SetActive(false);
            row.seeMoreItem.SetActive(false);
        }
    }

    private SongSelectDiscoverRow CreateNewRow() {
        // SetParent keeps world scale by default, so the local scale is reset to one to match the
        // table's space.
        SongSelectDiscoverRow row = (SongSelectDiscoverRow)GameObject.Instantiate(row_prefab);
        row.transform.SetParent(table.transform);
        row.transform.localScale = Vector3.one;
        // Closing the pre-game dialog resets the screen reached through the tab manager.
        row.pregameCloseAction = () => {
            songFilterTabManager.songSelectScreen.ResetUI();
        };
        return row;
    }

    /// <summary>
    /// Fills a new list with new-release ids, then sorts it in place by date and top order.
    /// </summary>
    private static List<string> CreateNewReleaseList() {
        List<string> productIds = new List<string>();
        SongFilterer.Filter(SongFilter.NewRelease, null, productIds);
        SongSorter.Sort(SongSorting.DateAndTopOrder, productIds, false);

        return productIds;
    }
    /// <summary>
    /// Coming-soon ids are sorted by name.
    /// </summary>
    private static List<string> CreateComingSoonList() {
        List<string> productIds = new List<string>();
        SongFilterer.Filter(SongFilter.ComingSoon, null, productIds);
        SongSorter.Sort(SongSorting.Name, productIds, false);

        return productIds;
    }
    /// <summary>
    /// Top-chart ids are sorted by rank.
    /// </summary>
    private static List<string> CreateTopChartList() {
        List<string> productIds = new List<string>();
        SongFilterer.Filter(SongFilter.TopChart, null, productIds);
        SongSorter.Sort(SongSorting.Rank, productIds, false);

        return productIds;
    }
    /// <summary>
    /// The tab meta is passed to the filter so it can pick the tab's tagged songs, which are then
    /// sorted by date and lock.
    /// </summary>
    private static List<string> CreateCustomList(SongFilterTabMeta meta) {
        List<string> productIds = new List<string>();
        SongFilterer.Filter(SongFilter.CustomTags, meta, productIds);

        SongSorter.Sort(SongSorting.DateAndLock, productIds, false);

        return productIds;
    }
}
