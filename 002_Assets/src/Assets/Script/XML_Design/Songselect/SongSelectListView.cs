/*
 * Shows all songs as a paged list of ten SmallSongItem rows per page, optionally filtered by a
 * search string. Initialize builds the product id list, and LoadPage queues the current page's
 * ids. Update then creates one row per frame from that queue. The current page and scrollbar value
 * are kept in static fields, so a new list view restores where the player left off. Previous and
 * Next wrap around when there is more than one page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class SongSelectListView : MonoBehaviour
{
    public GameObject listViewPanel;

    public GameObject smallSongItem_Ori;

    public Transform contents;

    public Text page;

    public GameObject pageRoot;

    public Image arrowTop;
    public Image arrowBottom;

    public Text customText;

    public OverflowController overflowController;

    public Scrollbar listviewScrollbar;

    int itemCount;
    bool isInit;

    /// <summary>
    /// These statics outlive the component, carrying the page and scroll position across scene
    /// loads.
    /// </summary>
    static float s_scorllBarValue;
    static int s_currentPage = 1;

    int currentPage;
    int maxPage;

    List<string> allProductId = new List<string>();
    List<GameObject> currentPageItem = new List<GameObject>();

    int maxPerPage = 10;


    public void ResetUI()
    {

        // Clears the list and marks it uninitialized so the next Show rebuilds it. With the list
        // now empty, maxPage is 0, so any saved page above 0 is reset to 1 and LoadPage clears the
        // view.
        pageRoot.SetActive(false);

        allProductId.Clear();

        isInit = false;

        currentPage = s_currentPage;

        maxPage = Mathf.CeilToInt((allProductId.Count * 1.0f) / (maxPerPage * 1.0f));

        if (currentPage > maxPage)
        {
            currentPage = 1;
            s_currentPage = 1;
        }

        LoadPage();

        arrowBottom.enabled = false;
        arrowTop.enabled = false;

        if (listviewScrollbar != null)
        {
            listviewScrollbar.value = s_scorllBarValue;
        }
    }


    public void Show(string search = null)
    {

        // A non-empty search always rebuilds the list. An empty or null search reuses whatever
        // list was last built, including an earlier search's results.
        if (!string.IsNullOrEmpty(search))
        {
            isInit = false;
        }

        if (isInit == false)
        { 
            Initialize(search);
        }
            
        listViewPanel.SetActive(true);

	}

	public void Hide()
	{
		listViewPanel.SetActive(false);
	}

    public void Awake()
    {
        pageRoot.SetActive(false);
    }

    void Initialize(string search)
    {
        if (customText != null && customText != null)
        {
            customText.text = string.Empty;
        }

        List<string> speached = new List<string>();

        allProductId.Clear();

        SongFilterer.Filter(SongFilter.All, null, speached);

        SongSorter.Sort(SongSorting.Date, speached, false);

        foreach (string pid in speached)
        {
            // A product is kept only if it is a YouTube video level, unless the active region id
            // is "TH", in which case this test admits every product. Hidden and coming-soon
            // products are skipped either way.
            if(!(ProductsTable.Instance.IsYouTubeVideoLevel(pid) || AppRegionMeta.Active.appRegionId == "TH"))
            {
                continue;
            }

            if (ProductsTable.Instance.IsVisible(pid) == false) continue;
            if (ProductsTable.Instance.IsComingSoon(pid)) continue;

            if (string.IsNullOrEmpty(search) == false)
            {
                //Search string
                string artistName = ProductsTable.Instance.GetArtistName(pid);
                string songName = ProductsTable.Instance.GetDisplayName(pid);
                string[] tags = ProductsTable.Instance.GetFilterTags(pid);

                bool has = false;
                // A product matches if any space-separated word is a case-insensitive substring of
                // the display name or equals one of its tags, ignoring case. For example, "rock"
                // matches the name "Rockstar" or a tag "ROCK". Empty words from repeated spaces
                // are skipped.
                foreach (string k in search.Split(' '))
                {
                    if (string.IsNullOrEmpty(k)) continue;

                    if (has == false)
                    {
                        if (string.IsNullOrEmpty(songName) == false)
                        {
                            if (songName.ToLower().Contains(k.ToLower()))
                            {
                                has = true;
                            }
                        }
                    }


                    if (has == false)
                    {
                        if (tags != null)
                        {
                            foreach (string tag in tags)
                            {
                                if (tag.ToLower() == k.ToLower())
                                {
                                    has = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (has) break;
                };


                if (has == false)
                {
                    continue;
                }
            }

            allProductId.Add(pid);
        }

        isInit = true;

        currentPage = s_currentPage;

        maxPage = Mathf.CeilToInt((allProductId.Count * 1.0f) / (maxPerPage * 1.0f));

        LoadPage();

        if (listviewScrollbar != null)
        {
            listviewScrollbar.value = s_scorllBarValue;
        }
    }


    Queue<string> pageProducts = new Queue<string>();

    void Update()
    {
        // Creates at most one row per frame to spread the work out. After the last queued row, the
        // overflow controller is refreshed once the page is complete.
        if (pageProducts.Count > 0)
        {
            string pid = pageProducts.Dequeue();

            GameObject a = GameObject.Instantiate(smallSongItem_Ori) as GameObject;
            SmallSongItem song = a.GetComponent<SmallSongItem>();
            a.transform.SetParent(contents, false);
            song.Setup(pid);

            currentPageItem.Add(a);

            if (pageProducts.Count == 0)
            {
                overflowController.Refresh();
            }
        }
        
    }

    void LoadPage()
    {
        // The page count is recomputed here because LoadPage can run after the list changes. For
        // example, 23 songs give 3 pages, and a saved page 5 falls back to 1.
        maxPage = Mathf.CeilToInt((allProductId.Count * 1.0f) / (maxPerPage * 1.0f));
        if (currentPage > maxPage)
        {
            currentPage = 1;
            s_currentPage = 1;
        }

        // A positive y offset of the contents is reset to zero before the new page is built.
        if (contents.transform.localPosition.y > 0)
        {
            contents.transform.localPosition = Vector3.zero;
        }

        // Clearing the queue stops rows from a previous page still being created after the switch.
        pageProducts.Clear();

        foreach (GameObject a in currentPageItem)
        {
            GameObject.Destroy(a);
        }
        currentPageItem.Clear();

        // For page 3 of 23 songs, start is 20 and end 29. The loop stops at index 23, so three ids
        // are queued.
        int start = (currentPage - 1) * maxPerPage;
        int end = start + (maxPerPage - 1);

        Debug.Log("Start at : " + start + " | End at : " + end);

        for (int i = start; i <= end; i++)
        {
            if (i >= allProductId.Count) break;
            pageProducts.Enqueue(allProductId[i]);
        }

        Debug.Log("All item = : " + allProductId.Count + "     Start:" + start + "     End:" + end);

        if (customText != null)
        {
            if (allProductId.Count <= 0)
            {
                customText.text = Locale.Strings.search_song_not_found;
            }
            else
            {
                customText.text = string.Empty;
            }
        }

        // The shown page total is never below 1, so an empty list reads "1/1". The pager is shown
        // only when there are at least two pages.
        page.text = currentPage.ToString() + "/" + ((maxPage <= 0) ? 1 : maxPage);

        itemCount = pageProducts.Count;

        // An empty page gets no Update calls that would refresh the overflow controller, so it is
        // refreshed here.
        if (pageProducts.Count == 0)
        {
            overflowController.Refresh();
        }

        pageRoot.SetActive(((maxPage <= 0) ? 1 : maxPage) > 1);
    }

    public void PreviousPage()
    {
        currentPage--;

        if (currentPage >= 1)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonArrow);
            LoadPage();
        }
        else
        {
            // Going back from page 1 wraps to the last page when there are several pages; with one
            // page it stays on 1 and reloads nothing.
            if (maxPage > 1)
            {
                currentPage = maxPage;
                GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonArrow);
                LoadPage();
            }
            else
            {
                currentPage = 1;
            }
        }

        s_currentPage = currentPage;
    }

    public void NextPage()
    {
        currentPage++;

        if (currentPage <= maxPage)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonArrow);
            LoadPage();
        }
        else
        {
            // Going past the last page wraps to 1 when there are several pages; otherwise the page
            // is clamped back without reloading.
            if (maxPage > 1)
            {
                currentPage = 1;
                GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonArrow);
                LoadPage();
            }
            else
            {
                currentPage = maxPage;
            }
        }

        s_currentPage = currentPage;
        
    }

    public void OnScrollBarChanged(float value)
    {
        // Only records the value; it is applied the next time the list is initialized or reset.
        s_scorllBarValue = value;
    }
}
