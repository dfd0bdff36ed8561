/*
 * Builds one horizontal row of discover items from product ids. AddItems creates at most MAX_ITEMS
 * cards, and only for products that have a sequence for the current mode and difficulty. Each card
 * reports press and release through SetDragging. While the row is not pressed, Update waits 0.2 s,
 * finds the nearest cell once, and eases the grid to it. The grid is kept between the first cell
 * and the last full page, and the arrows show whether more cells lie on either side.
 */
using UnityEngine;
using System.Collections.Generic;

public class SongSelectDiscoverRow : MonoBehaviour
{
    public const int MAX_ITEMS = 8;
    public const int MOVING_ITEMS = 3;

    /// <summary>
    /// Set at the end of every Update from the line's width divided by the cell width. It is zero
    /// until the first frame has run.
    /// </summary>
    private int itemsPerRow;

    public List<SongSelectDiscoverRowItem> rowItems { get; private set; }
    public SongSelectDiscoverRowItem rowItem_prefab;
    public UISprite icon;
    public UILabel headerLabel;
    public UILabel headerDetailLabel;
    public UIGrid itemsGrid;
    public GameObject arrowRight;
    public GameObject arrowLeft;
    public UISprite line;
    public AudioClip click_sfx;
    public UILabel seeMoreText;
    public GameObject seeMoreButton;
    public GameObject seeMoreItem;
    private SongFilterTabMeta tabMeta;
    public SongFilter songFilter;
    private SongSorting songSorting;
    private System.Action seeMoreAction;
    internal System.Action pregameCloseAction;

    private int itemsCount = 0;
    int itemInRow = 0;
    int moveIndex = 0;
    bool isDragging = false;

    int snapIndex = 0;
    float targetX = 0;

    /// <summary>
    /// Countdown after a release. Once it runs out, the snap cell is found once and delay is parked
    /// at float.MinValue, so FindSnapItem is not run again until the next press resets it.
    /// </summary>
    float delay = 0.2f;
    bool setArrowFlag = false;
    
    void Awake()
    {
        Camera uiCamera = GameObject.Find("NGUI Camera").GetComponent<Camera>();
        this.line.GetComponent<UIStretch>().uiCamera = uiCamera;
        this.arrowRight.GetComponent<UIAnchor>().uiCamera = uiCamera;
        this.arrowLeft.GetComponent<UIAnchor>().uiCamera = uiCamera;
        this.arrowLeft.gameObject.SetActive(false);
        this.seeMoreText.text = Locale.Strings.songSelectScreenDiscover_seeMore + " >";
    }

    public void RefreshUI()
    {
        if (rowItems != null)
            foreach (var item in this.rowItems)
                item.RefreshUI();
    }

    public void SetupSeeMoreButton(System.Action action)
    {
        this.seeMoreAction = action;
    }

    public void SeeMore()
    {
        if (seeMoreAction != null)
        {
            GlobalManager.PlaySFX(click_sfx);
            seeMoreAction();   
        }
    }

    public void AddItems(List<string> productIds)
    {
        int count = 0;
        this.rowItems = new List<SongSelectDiscoverRowItem>();
        foreach (string productId in productIds)
        {
            // A product is also accepted without a sequence when this row is the ComingSoon filter
            // in YouTube mode.
            if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty))
               || (this.songFilter == SongFilter.ComingSoon && TheGame.IsYoutubeMode())
               )
            {
                SongSelectDiscoverRowItem go = AddItem();
                go.SetProductId(productId);
                // The zero-padded index (for example "0003") puts the names in the order the items
                // were added when they are compared as text.
                go.gameObject.name = count.ToString("0000") + go.gameObject.name;
                this.rowItems.Add(go);
                this.itemsCount++;
                count++;
                if (count == MAX_ITEMS)
                    break;
            }
        }

        // A row with no qualifying product hides itself.
        if (this.itemsCount == 0)
        {
            this.gameObject.SetActive(false);
        }

        this.itemsGrid.repositionNow = true;
    }

    private SongSelectDiscoverRowItem AddItem()
    {
        var go = (SongSelectDiscoverRowItem)Instantiate(this.rowItem_prefab);
        go.GetComponent<SongSelectDiscoverRowItem>().discoverRow = this;
        go.transform.parent = itemsGrid.transform;
        go.transform.localScale = Vector3.one;
        return go;
    }

    public void SetHeader(string headerString, string detail = null)
    {
        if (string.IsNullOrEmpty(detail)) detail = " ";
        this.headerLabel.text = headerString;
        this.headerDetailLabel.text = detail;
    }

    public void SetIcon(string spriteName)
    {
         this.icon.spriteName = spriteName;
    }

    private void MoveLeft() {
        snapIndex -= 2;
    }

    private void MoveRight() {
        snapIndex += 2;
    }

    /// <summary>
    /// Picks the cell whose left edge is closest to the grid's offset. Example: cellWidth 200 and
    /// grid x -330 give distances 330, 130 and 70 for cells 0, 1 and 2, so the result is 2. Sets
    /// snapIndex as well as returning it, and gives 0 when no items exist.
    /// </summary>
    public int FindSnapItem() {
        if (this.rowItems == null)
            return 0;

        float snapDes = float.MaxValue;
        snapIndex = 0;

        for (int i = 0; i < itemInRow; i++)
        {
            float cal = Mathf.Abs(itemsGrid.transform.localPosition.x - (-itemsGrid.cellWidth * i));
            if (cal < snapDes) {
                snapDes = cal;
                snapIndex = i;
            }
        }

        return snapIndex;
    }

    public void SetDragging(bool isPress) {
        isDragging = isPress;
        delay = 0.2f;
    }
    
    void Update()
    {
        // The see-more cell counts as one more cell while it is active.
        itemInRow = this.rowItems.Count + (seeMoreItem.activeSelf ? 1 : 0);

        if (!isDragging) {
            if (delay >= 0.0) {
                delay -= Time.deltaTime;
            }else{
				if(delay > float.MinValue ){
	                snapIndex = FindSnapItem();
					delay = float.MinValue ;
				}

                Vector3 nowPos = itemsGrid.transform.localPosition;

                // The snap is clamped so that the last page stays full. Example: 9 cells with 4
                // per row allow at most index 5.
                if (snapIndex >= (itemInRow - itemsPerRow >= 0 ? itemInRow - itemsPerRow : 0))
                    snapIndex = (itemInRow - itemsPerRow >= 0 ? itemInRow - itemsPerRow : 0);

                if(snapIndex <= 0)
                    snapIndex = 0;

                // Moves 20% of the remaining distance each frame, so the grid slows as it nears
                // the target.
                itemsGrid.transform.localPosition = Vector3.Lerp(nowPos, new Vector3(-itemsGrid.cellWidth * snapIndex, nowPos.y, nowPos.z), 0.2f);
            }
        }

        // The leftmost allowed offset. If a drag pulls the grid past it, the grid eases back; the
        // next check does the same against 0 on the right.
        if (this.rowItems != null)
            targetX = -itemsGrid.cellWidth * (itemInRow - itemsPerRow >= 0 ? itemInRow - itemsPerRow : 0);
        
        
        Vector3 gridPos = itemsGrid.transform.localPosition;
       

        if (gridPos.x < targetX)
        {
            itemsGrid.transform.localPosition = Vector3.Lerp(gridPos, new Vector3(targetX, gridPos.y, gridPos.z), 0.2f);
        }

        if (this.rowItems != null)
            targetX = itemsGrid.cellWidth * 0;
        
        if (gridPos.x > targetX)
        {
            itemsGrid.transform.localPosition = Vector3.Lerp(gridPos, new Vector3(targetX, gridPos.y, gridPos.z), 0.2f);
        }

        // The right arrow shows while cells remain off to the right. The left arrow shows once the
        // grid has moved more than a quarter cell to the left.
        this.arrowRight.gameObject.SetActive((gridPos.x >= -itemsGrid.cellWidth*(itemInRow- itemsPerRow) + 0.25f ));
        this.arrowLeft.gameObject.SetActive((gridPos.x <= itemsGrid.cellWidth * -0.25f ));

        // Example: a line scaled to 800 with cells 200 wide gives 4 per row. This value is used on
        // the next frame.
        itemsPerRow = Mathf.RoundToInt(line.transform.localScale.x / itemsGrid.cellWidth);
        // When every cell fits on one page, the right arrow is switched off once, on the first
        // frame this holds.
        if (itemInRow <= itemsPerRow && !setArrowFlag) {
            setArrowFlag = true;
            this.arrowRight.gameObject.SetActive(false);
        }
    }
}
