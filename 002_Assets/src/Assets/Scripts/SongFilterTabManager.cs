/*
 * Owns the row of filter tabs on the song select screen and the static record of the chosen filter
 * and custom tag. Tabs join through AddTab: SongFilters adds the fixed filters, and Awake adds tag
 * tabs built from the active region's meta. The order of allTabs drives the scroll math in
 * OnTabClick. OnTabClick highlights the chosen tab, asks SongSelectScreen to refilter, hides or
 * shows the other tabs depending on whether Discover or Featured was picked, and moves the drag
 * camera. CurrentFilter, CurrentCustomTag and shouldClearPageCache are static, so they keep their
 * values across instances.
 */
using System.Collections.Generic;
using UnityEngine;

public class SongFilterTabManager : MonoBehaviour
{
    public SongSelectScreen songSelectScreen;
    public SongFilterTab tabPrefab;
    public UITable tabsTable;
    public Camera nguiCamera;
    public UIDraggableCamera dragCamera;
    public AudioClip sfx_filterButton;
    public UIAnchor playerBarUI;

    List<SongFilterTab> allTabs = new List<SongFilterTab>();
    int currentIndex;
    /// <summary>
    /// The static CurrentFilter starts at All. The private currentFilter starts at Discover and
    /// holds the previously clicked tab's filter, which OnTabClick reads for its scroll step before
    /// it overwrites the value.
    /// </summary>
    public static SongFilter CurrentFilter = SongFilter.All;
    private SongFilter currentFilter = SongFilter.Discover;

    public static bool shouldClearPageCache = true;
    public static string CurrentCustomTag;

    public void AddTab(GameObject obj)
    {
        var tab = obj.GetComponent<SongFilterTab>();
        AddTab(tab);
    }

    /// <summary>
    /// Connects the tab to this manager and its cameras, parents it under tabsTable so the table
    /// lays it out, resets its scale, and starts it inactive.
    /// </summary>
    public void AddTab(SongFilterTab tab)
    {
        tab.manager = this;
        tab.dragCamera.draggableCamera = dragCamera;
        tab.stretch.uiCamera = nguiCamera;

        tab.transform.SetParent(tabsTable.gameObject.transform);

        tab.transform.localScale = Vector3.one;

        tab.SetInactive();

        allTabs.Add(tab);
    }
	
    public void OnTabClick(SongFilterTab tab, bool highlightOnly = false, bool fromToggle = false)
    {
        // The page cache is kept only for a toggle call, through the filter-and-name overload,
        // that repeats the current filter with the same tag or when no tag is set. A direct user
        // click always clears it.
        if (CurrentFilter == tab.filter && (string.Equals(CurrentCustomTag, tab.filterName) || string.IsNullOrEmpty(CurrentCustomTag)) && fromToggle)
        {
            shouldClearPageCache = false;
        }
        else
        {
            shouldClearPageCache = true;
        }

        CurrentFilter = tab.filter;
        // An empty filterName is stored as null, so GetCurrentSongTab then returns the bare filter
        // name.
        CurrentCustomTag = string.IsNullOrEmpty(tab.filterName) ? null : tab.filterName;

        tab.SetActive();

        foreach (SongFilterTab Tab in allTabs)
        {
            if (Tab == tab)
            {
                continue;
            }

            Tab.SetInactive();
        }

        // When highlightOnly is true, only the visuals and scroll change and the song list is not
        // refiltered.
        if (!highlightOnly)
        {
            if (tab.filter == SongFilter.All)
            {
                songSelectScreen.Filter_All();
            }
            else if (tab.filter == SongFilter.CustomTags)
            {
                songSelectScreen.Filter_CustomTags(tab.meta);
            }
            else
            {
                songSelectScreen.Filter_Others(tab.filter, tab.sorting);
            }
        }

        // Choosing Discover or Featured hides every tab except All, Featured, Discover and the
        // clicked one. Any other choice shows every tab except Discover.
        if (tab.filter == SongFilter.Discover || tab.filter == SongFilter.Featured)
        {
            foreach (SongFilterTab Tab in allTabs)
            {
                if (Tab == tab || Tab.filter == SongFilter.All || Tab.filter == SongFilter.Featured || Tab.filter == SongFilter.Discover)
                {
                    continue;
                }
                else
                {
                    Tab.Hide();
                }
            }
        }
        else
        {
            foreach (SongFilterTab Tab in allTabs)
            {
                if (Tab.filter == SongFilter.Discover)
                {
                    continue;
                }
                else
                {
                    Tab.Show();
                }
            }
        }
        tabsTable.Reposition();

        Vector3 pos = dragCamera.transform.localPosition;
        var newTabIndex = allTabs.IndexOf(tab);

        // Worked example: moving from Discover to the tab at index 5 lowers the camera by 80 × (5
        // − 3) = 160. From any other filter the drop is a flat 80. Index 0 resets y to 0, and
        // indexes 1–3 leave y unchanged.
        if (newTabIndex > 3 && currentIndex != newTabIndex)
        {
            currentIndex = newTabIndex;
            int diff = 80;
            if (currentFilter == SongFilter.Discover)
            {
                diff = diff * (newTabIndex - 3);
            }
            pos.y = dragCamera.transform.localPosition.y - diff;
        }
        else if (newTabIndex == 0)
        {
            currentIndex = newTabIndex;
            pos.y = 0.0f;
        }
        else
        {
            currentIndex = newTabIndex;
        }
        pos.x = 0;
        dragCamera.transform.localPosition = pos;

        // This must come after the scroll math above, which reads the previous value.
        currentFilter = tab.filter;

        if (playerBarUI != null)
        {
            // Filter tabs other than Featured and Discover raise the player bar by 45 pixels.
            if (tab.filter != SongFilter.Featured && tab.filter != SongFilter.Discover)
            {
                playerBarUI.pixelOffset = new Vector2(0, 45);
            }
            else
            {
                playerBarUI.pixelOffset = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Clicks the first tab whose filter matches. CustomTags tabs must also match customTagsName.
    /// The call passes fromToggle true so a repeat can keep the page cache, and nothing happens
    /// when no tab matches.
    /// </summary>
    public void OnTabClick(SongFilter filter, string customTagsName, bool highlightOnly = false)
    {
        for (int i = 0; i < allTabs.Count; i++)
        {
            var tab = allTabs[i];
            if (tab.filter == filter)
            {
                if (filter != SongFilter.CustomTags || tab.filterName == customTagsName)
                {
                    OnTabClick(tab, highlightOnly, true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same matching rule as the overload above, but only reports whether a matching tab
    /// exists.
    /// </summary>
    public bool IsTabExist(SongFilter filter, string customTagsName)
    {
        for (int i = 0; i < allTabs.Count; i++)
        {
            var tab = allTabs[i];
            if (tab.filter == filter)
            {
                if (filter != SongFilter.CustomTags || tab.filterName == customTagsName)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Builds one tag tab for each region filter meta that is enabled for the filter column. A tab
    /// is created only when at least one of its songs has a sequence file for the current mode and
    /// difficulty.
    /// </summary>
    void Awake()
    {
        foreach (var songFilterTabMeta in AppRegionMeta.Active.GetSongFilterTabs())
        {
            if (!songFilterTabMeta.filterColumnEnabled)
            {
                continue;
            }

            var filteredProductIds = new List<string>();
            SongFilterer.Filter(SongFilter.CustomTags, songFilterTabMeta, filteredProductIds);

            var count = 0;
            foreach(var productId in filteredProductIds)
            {
                if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)))
                {
                    count++;
                }
            }
            // Counts only songs with that sequence file, so a tag whose songs are all unplayable
            // gets no tab.
            if (count == 0) continue;

            var custom = Instantiate(tabPrefab);
            custom.Set(songFilterTabMeta); //this has to be done before AddTab()
            AddTab(custom);
        }

        tabsTable.repositionNow = true;
    }

    /// <summary>
    /// Returns the enum name, or the enum name and custom tag joined by a space, in the same format
    /// as the analytics name in SongFilterTab.Click.
    /// </summary>
    public static string GetCurrentSongTab()
    {
        if (string.IsNullOrEmpty(CurrentCustomTag))
        {
            return CurrentFilter.ToString();
        }
        else
        {
            return CurrentFilter + " " + CurrentCustomTag;
        }
    }
}
