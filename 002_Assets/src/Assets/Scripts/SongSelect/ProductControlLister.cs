/*
 * Builds the song-select product list from the current filter, sort order and search text, and
 * adds the rows gradually rather than all at once. FilterAndSort fills filteredProductIds. Callers
 * then pass ids to EnqueueShow, which queues section-header keys and product keys. Update dequeues
 * at most one key per frame and instantiates a ProductSection or ProductControl under the UITable.
 * A reposition is then requested on the table and drag camera. The search keyword is held in
 * static fields, so the last search outlives this component and is reused by later FilterAndSort
 * calls that pass no search.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// For sync with stretch, UIStretch/UIWidget need uiCamera, UIWidget need draw call(Parent panel).
/// </summary>
public class ProductControlLister : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives destruction of the lister: OnDestroy copies the current keyword here,
    /// and FilterAndSort falls back to it whenever it is called with an empty search.
    /// </summary>
    private static string cacheSearchKeyword;     //search keyword cache
    /// <summary>
    /// Set only by FilterAndSort when a non-empty search is applied, and it holds the raw text
    /// rather than the lower-cased, space-stripped form kept in search.
    /// </summary>
    private static string currentSearchKeyword = null;

    public SongSelectScreen songSelectScreen;
    public PageNavigator navigator;
    public UITable table;
    public UIDraggableCamera DragCamera;
    public Camera NGUICamera;
    public ProductControl productPrefab;
    public ProductSection sectionPrefab;
    public PlayerBar playerBar;
    public GameObject bottomNavigate;
    public MessageProductControl messageItem;

    public void SaveCurrentSearchKeyword() { cacheSearchKeyword = currentSearchKeyword; }
    public static void ClearCurrentSearchKeyword() { currentSearchKeyword = null; cacheSearchKeyword = null; }
    public string CachedSearchKeyword { get { return cacheSearchKeyword; } }
    public string CurrentSearchKeyword { get { return currentSearchKeyword; } }
    void OnDestroy() { SaveCurrentSearchKeyword(); }

    /// <summary>
    /// Local Y that ResetCamera puts the drag camera back to.
    /// </summary>
    private float cameraStartY = -110f;

    public string FilterName
    {
        // A tab meta, when present, takes precedence; otherwise the name comes from SongFilterer
        // for the filter enum, and its url, description and button outputs are ignored.
        get
        {
            if (meta != null) {
                return meta.filterName;
            }

            string url, name, description, button;
            SongFilterer.GetFilterMeta(filter, out url, out name, out description, out button);
            return name;
        }
    }

    public bool HasHomePage {
        get {
            // True only for the unfiltered default view, e.g. filter All with Default sorting and
            // no search; any search text or other filter or sort makes it false.
            return string.IsNullOrEmpty(search) && filter == SongFilter.All && sorting == SongSorting.Default;
        }
    }

    private SongFilter filter;
    private SongFilterTabMeta meta;
    private SongSorting sorting;
    private string search;

    /// <summary>
    /// Result of the last FilterAndSort, in sorted order. EnqueueShow ignores any id not in this
    /// list.
    /// </summary>
    [NonSerialized]
    public List<string> filteredProductIds = new List<string>();

    /// <summary>
    /// Keys are "SECTION_&lt;identifier&gt;" for a header, "&lt;identifier&gt;_&lt;productId&gt;"
    /// for a product inside a section, or a bare product id; Update consumes them one per frame.
    /// </summary>
    private Queue<string> productIdsToAdd = new Queue<string>();
    private List<ProductControl> productControls = new List<ProductControl>();
    private List<ProductSection> productSections = new List<ProductSection>();

    /// <summary>
    /// Seconds left before the next queued key may be processed; set to 0.05 after each product row
    /// is created.
    /// </summary>
    private float delayAdd = 0f;

    public int ProductCount
    {
        get { return filteredProductIds.Count; }
    }

    /// <summary>
    /// Suffix for generated object names; Clear does not reset it, so names stay unique for the
    /// life of this component.
    /// </summary>
    private int itemsCount = 0;
    /// <summary>
    /// Defers the table reposition and camera bounds check to the start of the next Update.
    /// </summary>
    private bool needReposition = false;

    void Update()
    {
        if (needReposition) {
            table.repositionNow = true;
            DragCamera.ConstrainToBounds(true);
            // A small upward momentum nudges the draggable camera so it settles inside the new
            // bounds.
            DragCamera.currentMomentum = Vector2.up * 0.1f;
            needReposition = false;
        }

        if (delayAdd > 0f) {
            delayAdd -= Time.deltaTime;
            // Clamped to exactly zero because the check below compares against 0f exactly; a
            // slightly negative value would stall the queue.
            delayAdd = Mathf.Max(delayAdd, 0f);
        }

        // At most one key per frame. Section headers do not set a delay, so the product after a
        // header is created on the following frame.
        if (delayAdd == 0f && productIdsToAdd.Count > 0) {
            UpdateInfoControl();

            // A count of 1 before the dequeue means this is the last pending key, so the bottom
            // navigation appears together with the final row.
            if (productIdsToAdd.Count == 1) {
                bottomNavigate.SetActive(true);
            }

            string item = productIdsToAdd.Dequeue();

            if (item.StartsWith("SECTION")) {
                // Splits only at the first underscore, so a custom section name keeps its own
                // underscores, e.g. "SECTION_My_List" gives "My_List".
                string[] sectionData = item.Split("_".ToCharArray(), 2);
                if (sectionData.Length == 2) {
                    TryCreateSection(sectionData[1]);
                }
            } else {
                string section = item;
                string id = null;
                // For "NewRelease_abc" the prefix "NewRelease" is passed as
                // TryCreateProductControl's section argument and "abc" as its product id; a bare
                // "abc" passes a null section and id "abc".
                string[] ids = item.Split("_".ToCharArray(), 2);

                if (ids.Length == 2) {
                    id = ids[0];
                    section = ids[1];
                }               

                ProductControl control = TryCreateProductControl(id, section);

                if (control != null) {
                    // Rank numbers appear in row names only for the TopChart filter.
                    if (filter != SongFilter.TopChart) {
                        control.SetNameWithoutRank();
                    } else {
                        control.SetNameWithRank();
                    }
                    delayAdd = 0.05f;
                }
            }

            //Handle unreposition bug
            if (productControls.Count < 3) {
                needReposition = true;
            }

            if (productIdsToAdd.Count == 0) {
                needReposition = true; //Make drag more practical
            }
        }
    }

    /// <summary>
    /// Shows the info message once per Clear, and only on the first navigator page. Tab meta
    /// supplies the name and description with no button; otherwise the message appears only if
    /// SongFilterer reports meta for the filter.
    /// </summary>
    private void UpdateInfoControl()
    {
        if (!messageItem.gameObject.activeSelf && navigator.CurrentPage == 0) {
            if (meta != null) {
                messageItem.gameObject.SetActive(true);
                messageItem.SetData(filter, meta.name, meta.description, null);
            } else {
                string url, name, description, button;
                if (SongFilterer.GetFilterMeta(filter, out url, out name, out description, out button)) {
                    messageItem.gameObject.SetActive(true);
                    messageItem.SetData(filter, name, description, button);
                }
            }
        }
    }

    /// <summary>
    /// Built-in section types use their enum name as the identifier, while None or Custom use
    /// customSectionName if it is given. For id "abc" with section FSD, "SECTION_FSD" is queued
    /// unless already pending, then "FSD_abc".
    /// </summary>
    public void EnqueueShow(string id, ProductSectionType section = ProductSectionType.None, string customSectionName = null)
    {
        if (!filteredProductIds.Contains(id)) {
            return;
        }

        if (productIdsToAdd.Contains(id)) {
            return;
        }

        string sectionIdentifier = null;
        if (section != ProductSectionType.None && section != ProductSectionType.Custom) {
            sectionIdentifier = section.ToString();
        } else if (!string.IsNullOrEmpty(customSectionName)) {
            sectionIdentifier = customSectionName;
        }

        if (!string.IsNullOrEmpty(sectionIdentifier)) {
            string sectionKey = "SECTION_" + sectionIdentifier;
            if (!productIdsToAdd.Contains(sectionKey)) {
                productIdsToAdd.Enqueue(sectionKey);
            }
        }

        string enqueueKey = id;
        if (!string.IsNullOrEmpty(sectionIdentifier)) {
            enqueueKey = sectionIdentifier + "_" + enqueueKey;
        }

        productIdsToAdd.Enqueue(enqueueKey);
    }

    /// <summary>
    /// Destroys created rows and drops pending keys but keeps filteredProductIds, so the same
    /// results can be enqueued again; Reset also clears the list.
    /// </summary>
    public void Clear()
    {
        foreach (ProductControl control in productControls) {
            Destroy(control.gameObject);
        }

        foreach (ProductSection section in productSections) {
            Destroy(section.gameObject);
        }

        productSections.Clear();
        productControls.Clear();
        productIdsToAdd.Clear();
        bottomNavigate.SetActive(false);
        messageItem.gameObject.SetActive(false);
        ResetCamera();      
    }

    /// <summary>
    /// An unparsable section falls back to Custom. The row is parented to the table with X zeroed
    /// and unit scale, and is wired so a purchase refreshes the player bar and closing its popup
    /// resets the screen.
    /// </summary>
    private ProductControl TryCreateProductControl(string section, string id)
    {
        ProductSectionType sectionType = EnumParser.Parse<ProductSectionType>(section, ProductSectionType.Custom);
        ProductControl instance = UnityEngine.Object.Instantiate(productPrefab);
        instance.purchasedCallback = playerBar.UpdateUI;
        instance.transform.parent = table.transform;
        instance.transform.localPosition = new Vector3(0, instance.transform.localPosition.y,
                                                       instance.transform.localPosition.z);
        instance.transform.localScale = Vector3.one;
        instance.SetProduct(id);
        instance.onPopupCloseCallback = delegate {
            songSelectScreen.ResetUI();
        };
        // Zero-padded so that name order follows section type and then creation order, e.g.
        // section value 3 and count 12 give "00003_00012".
        instance.gameObject.name = ((int)sectionType).ToString("00000") + "_" + (itemsCount++).ToString("00000");

        // Every drag handler in the row is pointed at the shared draggable camera, so dragging
        // over a row scrolls the list.
        var dragCameras = instance.gameObject.GetComponentsInChildren<UIDragCamera>();
        foreach (var dragCamera in dragCameras)
            dragCamera.draggableCamera = DragCamera;

        instance.BackgroundStretch.uiCamera = NGUICamera;

        productControls.Add(instance);
        table.Reposition();

        return instance;
    }

    private ProductSection TryCreateSection(string section)
    {
        ProductSectionType sectionType = EnumParser.Parse<ProductSectionType>(section, ProductSectionType.Custom);
        // Custom sections show their identifier as-is; built-in types get localized text from
        // ProductSectionHelper.
        string sectionText = sectionType == ProductSectionType.Custom ? section : ProductSectionHelper.GetSectionString(sectionType);

        ProductSection instance = UnityEngine.Object.Instantiate(sectionPrefab);
        instance.transform.parent = table.transform;
        instance.transform.localPosition = new Vector3(0, instance.transform.localPosition.y,
                                                       instance.transform.localPosition.z);
        instance.transform.localScale = Vector3.one;
        instance.SetData(sectionText);
        instance.gameObject.name = ((int)sectionType).ToString("00000") + "_" + (itemsCount++).ToString("00000");

        var dragCameras = instance.gameObject.GetComponentsInChildren<UIDragCamera>();
        foreach (var dragCamera in dragCameras)
            dragCamera.draggableCamera = DragCamera;

        instance.backgroundStretch.uiCamera = NGUICamera;
        productSections.Add(instance);
        table.Reposition();

        return instance;
    }

    /// <summary>
    /// Puts the camera back at the top of the list, X 0 and Y cameraStartY, then constrains it and
    /// adds the same small nudge used after repositioning.
    /// </summary>
    public void ResetCamera()
    {
        Vector3 pos = DragCamera.transform.localPosition;
        pos.y = cameraStartY; //Wiggle to get it right
        pos.x = 0f;
        DragCamera.transform.localPosition = pos;

        DragCamera.ConstrainToBounds(true);
        DragCamera.currentMomentum = Vector2.up * 0.1f;
    }

    void Reset()
    {
        Clear();
        filteredProductIds.Clear();
    }

    /// <summary>
    /// Passes no search, so the cached keyword is applied if one exists.
    /// </summary>
    public void FilterAndSort(SongFilter filter, SongSorting sorting, SongFilterTabMeta meta = null)
    {
        FilterAndSort(filter, sorting, null, meta);
    }

    public void FilterAndSort(SongFilter filter, SongSorting sorting, string search, SongFilterTabMeta meta = null)
    {
        // Destroys existing rows and empties the id list before it is refilled.
        Reset();

        if (string.IsNullOrEmpty(search)) {
            search = cacheSearchKeyword;
        }
        // Normalized for matching, e.g. "Love Song" becomes "lovesong".
        this.search = !string.IsNullOrEmpty(search) ? search.ToLower().Replace(" ", string.Empty) : null;
        this.filter = filter;
        this.sorting = sorting;
        this.meta = meta;

        // The second pass removes entries from the same list the first pass produced; sorting is
        // told whether the navigator is on its first page.
        SongFilterer.Filter(filter, meta, filteredProductIds);
        SongFilterer.Filter(SongFilter.RemoveSongByMode, meta, filteredProductIds);
        SongSorter.Sort(sorting, filteredProductIds, navigator.CurrentPage == 0);

        if (!string.IsNullOrEmpty(search)) {
            // Ids to drop are collected first and removed afterwards, because removing from a List
            // during its foreach throws.
            Queue<string> removeList = new Queue<string>();
            foreach (string productID in filteredProductIds) {
                string productName = ProductsTable.Instance.GetDisplayName(productID);
                string artistName = ArtistsTable.Instance.GetArtistName(ProductsTable.Instance.GetArtistId(productID));

                // A product is kept if either its display name or its artist name contains the
                // normalized search text.
                if (!string.IsNullOrEmpty(productName) && productName.ToLower().Replace(" ", string.Empty).Contains(this.search)) {
                    continue;
                }

                if (!string.IsNullOrEmpty(artistName) && artistName.ToLower().Replace(" ", string.Empty).Contains(this.search)) {
                    continue;
                }

                removeList.Enqueue(productID);
            }

            while (removeList.Count > 0) {
                filteredProductIds.Remove(removeList.Dequeue());
            }

            currentSearchKeyword = search;
        }

        // The navigator is synced only after filtering, sorting and search removal have produced
        // the final list.
        navigator.Sync();
    }

    /// <summary>
    /// The sort option is parsed from the item text, falling back to Default; the filter and meta
    /// are kept, and the search comes from the cached keyword.
    /// </summary>
    void OnSelectionChange(string item)
    {
        SongSorting newSorting = EnumParser.Parse<SongSorting>(item, SongSorting.Default);
        FilterAndSort(filter, newSorting, meta);
    }
}
