/*
 * Runs the song-request search screen. On open it hides most UI cameras, shows the top-vote list
 * and waits for a query. A query can be submitted through the input's submit event or the Return
 * key. Submitting clears the old rows, calls SongVotingSearch.Search and moves to Searching.
 * SearchCallBack builds one inactive row per usable result, then PageRender activates one ten-row
 * slice and flags a layout pass that FixedUpdate performs. The state field decides which search
 * replies are used and which panels show, and back either closes the screen, restoring the
 * recorded cameras, or returns from results to the top-vote view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class YoutubeRequest : MonoBehaviour
{

    public UIInput input;
    public GameObject itemPrefab;
    public Transform content;
    public UIGrid grid;
    public BoxCollider area;
    public UILabel customText;
    public GameObject dragCamera;
    public UILabel pageText;
    public GameObject pageRoot;
    public UISprite searchButtonSprite;
    public BoxCollider searchButtonCollider;
    public GameObject SearchRoot;
    public UIAnchor fadeAnchor;
    public YoutubeTopVote topVote;

    /// <summary>
    /// GameObjects deactivated in Awake, kept so EnableCameras can reactivate exactly these when
    /// the screen closes.
    /// </summary>
    private List<GameObject> disabledCameras;
    private string keyword;
    private State state;
    /// <summary>
    /// First row script created by a search; Reposition reads its background scale as the grid cell
    /// width. It is only replaced once Unity reports it null, such as after a later search destroys
    /// that row.
    /// </summary>
    private YoutubeRequestItem item;
    /// <summary>
    /// Every row of the current search in result order; page N shows indices (N-1)*itemPerPage
    /// through N*itemPerPage-1.
    /// </summary>
    private List<GameObject> allSearchItems;
    private int currentPage = 1;
    private int pageMax = 1;
    private int itemPerPage = 10;
    /// <summary>
    /// Set by PageRender and consumed by FixedUpdate, so the grid is laid out on a later physics
    /// step rather than in the same call that changes which rows are active.
    /// </summary>
    private bool needReposition;

    private enum State
    {
        Normal,
        Searching,
        ShowResult,
        ShowNoResult,
    }

    private void Awake()
    {
        HardwareBack.Register(HardWareBack, -2, true);
        DisableCameras();
        SetState(State.Normal);
    }

    private void Start()
    {
        // Routes the input's submit event to OnSubmit, one of two paths into OnClickSearch besides
        // the Return check in Update.
        input.eventReceiver = gameObject;
        input.functionName = "OnSubmit";
    }

    void OnSubmit()
    {
        OnClickSearch();
    }

    private void HardWareBack()
    {
        // While the text field has focus, back is swallowed and the screen stays open.
        if (input.selected)
        {
            return;
        }
        Close();
    }

    private void Close()
    {
        // In Normal, or when the top-vote list found nothing, back leaves the screen: the cameras
        // hidden in Awake come back and this object is destroyed. From any other state it only
        // returns to Normal, which also empties the query.
        if (state == State.Normal || topVote.IsNoResult)
        {
            MeldaniaAnalyticsTagManager.TrackEventSongRequest("back", null);
            EnableCameras();
            Destroy(gameObject);
        }
        else
        {
            SetState(State.Normal);
        }
    }

    private void OnDestroy()
    {
        HardwareBack.Unregister(HardWareBack);
    }

    void OnClickSearch()
    {
        // A pending search blocks another; if OnSubmit and the Return check both fire, the second
        // call returns here. An empty label also blocks the search.
        if (state == State.Searching || string.IsNullOrEmpty(input.label.text))
        {
            return;
        }
        SetState(State.Searching);
        currentPage = 1;
        // Iterating a Transform yields its direct children, so every row of the previous search is
        // destroyed; the guard keeps the container itself. Destroy takes effect at the end of the
        // frame.
        foreach (Transform allGameObject in content.gameObject.GetComponentInChildren<Transform>())
        {
            if (allGameObject.gameObject != content.gameObject)
            {
                Destroy(allGameObject.gameObject);
            }
        }
        // Spaces become '+', so "my song" is sent as "my+song".
        keyword = input.text.Replace(' ', '+');
        SongVotingSearch.Search(keyword, SearchCallBack);
        MeldaniaAnalyticsTagManager.TrackEventSongRequest("search", keyword);
        dragCamera.transform.localPosition = Vector3.zero;

    }

    private void SearchCallBack(SongVotingSearchResult data)
    {
        // Unity's == reports a destroyed component as null, so a reply after the screen closed is
        // dropped; the state test drops a reply that arrives after back returned to Normal.
        if (this == null || state != State.Searching)
        {
            return;
        }
        if (data.items == null)
        {
            SetState(State.ShowNoResult);
            return;
        }
        allSearchItems = new List<GameObject>();
        foreach (var resultItem in data.items)
        {
            // Results whose channel or title contains "vevo", in any letter case, get no row.
            if (resultItem.snippet.channelTitle.ToLower().Contains("vevo"))
            {
                continue;
            }
            if (resultItem.snippet.title.ToLower().Contains("vevo"))
            {
                continue;
            }
            GameObject itemGo = Instantiate(itemPrefab);
            // Rows start inactive; PageRender decides which ones to show.
            itemGo.SetActive(false);
            YoutubeRequestItem itemScript = itemGo.GetComponent<YoutubeRequestItem>();
            itemScript.name.text = resultItem.snippet.title ?? "No Title Name";
            itemScript.channel.text = resultItem.snippet.channelTitle ?? "No Channel Name";
            itemScript.youtubeId = resultItem.id.videoId ?? string.Empty;
            itemScript.imageUrl = resultItem.snippet.thumbnails.medium.url;
            itemGo.transform.SetParent(content, false);
            allSearchItems.Add(itemGo);
            if (item == null)
            {
                item = itemScript;
            }
        }
       
        // Zero rows, including when every result was filtered out, shows the no-result message.
        if (allSearchItems.Count <= 0)
        {
            SetState(State.ShowNoResult);
            return;
        }
        // Example: 23 rows at 10 per page gives CeilToInt(2.3) = 3 pages; OnClickSearch already
        // set currentPage to 1, so the clamps below leave it there.
        pageMax = Mathf.CeilToInt((float) allSearchItems.Count/(float) itemPerPage);
        if (currentPage > pageMax)
        {
            currentPage = pageMax;
        }
        if (currentPage <= 0)
        {
            currentPage = 1;
        }
        if (pageMax < 1)
        {
            pageMax = 1;
        }
        PageRender();
        SetState(State.ShowResult);
    }

    private void PageRender()
    {
        dragCamera.transform.localPosition = Vector3.zero;
        if (allSearchItems == null)
        {
            pageRoot.SetActive(false);
            return;
        }

        pageRoot.SetActive(true);
        // Example: page 2 gives startCount 10, so rows 10 to 19 are activated and the rest
        // deactivated; page 3 of 23 rows shows only 20 to 22.
        int startCount = (currentPage - 1) * itemPerPage;
        for (int i = 0; i < allSearchItems.Count; i++)
        {
            if (i >= allSearchItems.Count)
            {
                break;
            }
            if (i >= startCount && i <= startCount + (itemPerPage - 1))   
            {
                allSearchItems[i].SetActive(true);
            }
            else
            {
                allSearchItems[i].SetActive(false);
            }
        }
        // NGUI colour tags tint the current page number and render the rest white, e.g. "2/3".
        pageText.text = string.Concat("[03C7F5]", currentPage, "[FFFFFF]/", pageMax);
        needReposition = true;
        customText.text = string.Empty;

    }

    void NextPage()
    {
        // On the last page the counter is pushed back and nothing is re-rendered, so the tap
        // changes nothing.
        currentPage++;
        if (currentPage > pageMax)
        {
            currentPage = pageMax;
        }
        else
        {
            PageRender();
        }
    }

    void PreviousPage()
    {
        // Likewise, on page 1 the tap changes nothing.
        currentPage--;
        if (currentPage < 1)
        {
            currentPage = 1;
        }
        else
        {
            PageRender();
        }
    }

    private void SetState(State state)
    {
        this.state = state;
        switch (state)
        {
            case State.Normal:
                pageRoot.SetActive(false);
                searchButtonSprite.color = Color.white;
                searchButtonCollider.enabled = true;
                customText.text = string.Empty;
                SearchRoot.SetActive(false);
                topVote.Show();
                fadeAnchor.gameObject.SetActive(true);
                fadeAnchor.relativeOffset = Vector2.zero;
                input.text = string.Empty;
                break;
            case State.Searching:
                pageRoot.SetActive(false);
                searchButtonSprite.color = new Color(0.3f, 0.3f, 0.3f);
                // The button is greyed and its collider off only while Searching, so it cannot
                // start an overlapping request.
                searchButtonCollider.enabled = false;
                customText.text = Locale.Strings.SongRequest_searching ?? "Searching..";
                SearchRoot.SetActive(true);
                topVote.Hide();
                fadeAnchor.gameObject.SetActive(false);
                break;
            case State.ShowResult:
                pageRoot.SetActive(true);
                searchButtonSprite.color = Color.white;
                searchButtonCollider.enabled = true;
                customText.text = string.Empty;
                SearchRoot.SetActive(true);
                topVote.Hide();
                fadeAnchor.gameObject.SetActive(true);
                // ShowResult is the only state that shifts the fade anchor, 0.15 vertically;
                // Normal puts it back to zero.
                fadeAnchor.relativeOffset = new Vector2(0f, 0.15f);
                break;
            case State.ShowNoResult:
                pageRoot.SetActive(false);
                searchButtonSprite.color = Color.white;
                searchButtonCollider.enabled = true;
                customText.text = Locale.Strings.SongRequest_searchNoResult ?? "No results found";
                SearchRoot.SetActive(true);
                topVote.Hide();
                fadeAnchor.gameObject.SetActive(false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// FindObjectsOfType returns active objects only, so cameras already inactive are never
    /// recorded. Each enabled UICamera outside the seven listed layers has its whole GameObject
    /// deactivated and stored.
    /// </summary>
    private void DisableCameras()
    {
        disabledCameras = new List<GameObject>();
        UICamera[] uiCameras = FindObjectsOfType<UICamera>();
        foreach (UICamera uiCamera in uiCameras)
        {
            if (uiCamera.gameObject.layer == LayerMask.NameToLayer("EasyShop"))
            {
                continue;
            }
            if (uiCamera.gameObject.layer == LayerMask.NameToLayer("EasyShop2"))
            {
                continue;
            }
            if (uiCamera.gameObject.layer == LayerMask.NameToLayer("Water"))
            {
                continue;
            }
            if (uiCamera.gameObject.layer == LayerMask.NameToLayer("2D Background"))
            {
                continue;
            }
            if (uiCamera.gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                continue;
            }
            if (uiCamera.gameObject.layer == LayerMask.NameToLayer("ParticleBackground"))
            {
                continue;
            }
            if (uiCamera.gameObject.layer == LayerMask.NameToLayer("Tutorial"))
            {
                continue;
            }
            if (uiCamera.enabled == true)
            {
                uiCamera.gameObject.SetActive(false);
                disabledCameras.Add(uiCamera.gameObject);
            }
        }
    }

    private void EnableCameras()
    {
        if (disabledCameras == null)
        {
            return;
        }
        foreach (GameObject disabledCamera in disabledCameras)
        {
            disabledCamera.gameObject.SetActive(true);
        }
        // Clearing the list makes a repeated call do nothing.
        disabledCameras.Clear();
    }

    private void Update()
    {
        if (input.selected && Input.GetKeyDown(KeyCode.Return))
        {
            OnClickSearch();
        }
    }

    void FixedUpdate()
    {
        if (needReposition)
        {
            Reposition();
            needReposition = false;
        }
    }

    void Reposition()
    {
        if (item != null)
        {
            // Cell width follows the first row's background x scale, and the grid anchor moves
            // left by half of it: scale 600 gives cellWidth 600 and pixelOffset (-300, -100).
            float scale = item.bgImage.transform.localScale.x;
            grid.cellWidth = scale;
            grid.gameObject.GetComponent<UIAnchor>().pixelOffset = new Vector2(-scale / 2, -100);
        }
        grid.Reposition();
        // The drag collider is refitted to the laid-out rows, with its z forced to -1.
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(content);
        Vector3 center = b.center;
        center.z = -1f;
        area.center = center;
        area.size = b.size; 
    }
}
