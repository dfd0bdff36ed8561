/*
 * Builds the song-select grid on the first Show. It creates one scrolling row each for Featured,
 * New Release and Top Song, then one per region-defined filter tab, then Coming Soon, and keeps
 * them in that order in rowList. Each row gets its product ids by filtering into a fresh list and
 * sorting it, and its inner scroll is linked to the outer scroll rect.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SongSelectGridView : MonoBehaviour {

    public GameObject gridViewPanel;
    public GameObject row_ori;

    public Transform contents;

    public ScrollRect scroll;
    public Image arrowTop;
    public Image arrowBottom;

    bool isInit = false;
    int itemCount = 0;

    public List<SongSelectRow> rowList = new List<SongSelectRow>();

    public void Show()
    {

        // Rows are built only once; later Shows just reactivate the panel.
        if (isInit == false) Initialize();

        gridViewPanel.SetActive(true);
    }

    public void Hide()
    {
        gridViewPanel.SetActive(false);
    }

    void Initialize()
    {
        arrowBottom.enabled = false;
        arrowTop.enabled = false;

        CreateRow("Featured", SongFilter.Featured, SongSorting.FeaturedTopOrder);
        CreateRow("New Release", SongFilter.NewRelease, SongSorting.Date);
        CreateRow("Top Song", SongFilter.TopChart, SongSorting.DateAndTopOrder);

        List<SongFilterTabMeta> filterTabMeta = AppRegionMeta.Active.GetSongFilterTabs();
        foreach(var meta in filterTabMeta)
        {
            CreateCustomRow(meta);
        }

        CreateRow("Coming Soon", SongFilter.ComingSoon, SongSorting.DateAndTopOrder);

        isInit = true;

        itemCount = rowList.Count;
    }

    void CreateCustomRow(SongFilterTabMeta meta)
    {
        List<string> speached = new List<string>();
        // Custom rows filter by the tab's tags and always sort by date and lock, whatever the tab
        // defines.
        SongFilterer.Filter(SongFilter.CustomTags, meta, speached);

        SongSorter.Sort(SongSorting.DateAndLock, speached, false);

        GameObject row_obj = GameObject.Instantiate(row_ori) as GameObject;
        SongSelectRow row = row_obj.GetComponent<SongSelectRow>();

        // The row's inner scroll is given the outer ScrollRect and applied before the row is
        // parented and filled.
        row.secondSroll.OtherScrollRect = scroll;
        row.secondSroll.Apply();

        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position.
        row_obj.transform.SetParent(contents, false);
        
        row.SetUp(meta.filterName, speached);

        rowList.Add(row);
    }

    void CreateRow(string name, SongFilter filter, SongSorting sort)
    {

        List<string> speached = new List<string>();
        SongFilterer.Filter(filter, null, speached);

        SongSorter.Sort(sort, speached, false);

        GameObject row_obj = GameObject.Instantiate(row_ori) as GameObject;

        SongSelectRow row = row_obj.GetComponent<SongSelectRow>();

        row.secondSroll.OtherScrollRect = scroll;
        row.secondSroll.Apply();

        row_obj.transform.SetParent(contents, false);

        row.SetUp(name, speached);

        rowList.Add(row);
    }

    public void OnScrollBarChanged(float value)
    {
    }

}
