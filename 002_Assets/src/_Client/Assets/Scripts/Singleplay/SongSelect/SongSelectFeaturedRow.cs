/*
 * Runs a horizontally scrolling featured row of up to MAX_ITEMS song items, filled in Awake with
 * featured ids that have a sequence file for the current mode and difficulty. Items are counted
 * two per column, so the column count itemInRow is half the item count rounded up, plus one when a
 * banner is on. After a press ends and a short delay, Update eases the grid to the nearest column,
 * keeps the scroll between zero and the last full page, and switches the arrows. Items report
 * presses through SetDragging, which restarts that delay.
 */
using UnityEngine;
using System.Collections.Generic;

public class SongSelectFeaturedRow : MonoBehaviour {

    public const int MAX_ITEMS = 8;  // not width of grid but the horizontal scroll range
    public const int MOVING_ITEMS = 3;   // not width of grid but the horizontal event firing scroll range

    /// <summary>
    /// Number of visible columns, derived from the line width in Update; it is zero until the first
    /// Update.
    /// </summary>
    private int itemsPerRow = 0;

    public SongSelectFeaturedRowItem rowItem_prefab;
    public UIGrid itemsGrid;
    public GameObject arrowRight;
    public GameObject arrowLeft;
    public UISprite line;

    public AudioClip click_sfx;

    private SongFilterTabMeta tabMeta;
    public SongFilter songFilter;

    private SongSorting songSorting;

    private System.Action seeMoreAction;

    internal System.Action pregameCloseAction;

    public List<SongSelectFeaturedRowItem> rowItems { get; private set; }

    private int itemsCount = 0;
    private int itemInRow;
    /// <summary>
    /// Set through ActiveBanner; adds one column to itemInRow.
    /// </summary>
    private bool isBannerOn;
    
    private int moveIndex = 0;
    /// <summary>
    /// Seconds to wait after a release before snapping; SetDragging resets it to 0.2.
    /// </summary>
    private float delay = .2f;
    private bool isDragging = false;
    /// <summary>
    /// The column the grid eases toward; column i sits at x = -cellWidth * i.
    /// </summary>
    private int snapIndex = 0;
    private float targetX = 0;
    /// <summary>
    /// Makes sure the right arrow is hidden only once, when all columns fit.
    /// </summary>
    private bool setArrowFlag = false;

    private void Awake() {
        // The scene needs an object named "NGUI Camera"; the stretch and anchor components
        // position themselves against it.
        Camera NGUICamera = GameObject.Find("NGUI Camera").GetComponent<Camera>();
        line.GetComponent<UIStretch>().uiCamera = NGUICamera;
        arrowRight.GetComponent<UIAnchor>().uiCamera = NGUICamera;
        arrowLeft.GetComponent<UIAnchor>().uiCamera = NGUICamera;

        // The left arrow starts hidden because the scroll starts at x 0.
        arrowLeft.gameObject.SetActive(false);

        #region Test
        // The row fills itself with Featured ids in FeaturedTopOrder.
        List<string> productIds = new List<string>();
        SongFilterer.Filter(SongFilter.Featured, null, productIds);
        SongSorter.Sort(SongSorting.FeaturedTopOrder, productIds, false);        
        AddItems(productIds);
        #endregion
    }

    /// <summary>
    /// Refreshes each item, then repositions the grid at once.
    /// </summary>
    public void RefreshUI() {
        if(rowItems != null) {
            foreach(SongSelectFeaturedRowItem item in rowItems) {
                item.RefreshUI();
            }
        }

        itemsGrid.Reposition();
    }

    public void SetupSeeMoreButton(System.Action action) {
        seeMoreAction = action;
    }
    
    /// <summary>
    /// Plays the click sound and runs the stored action only when one has been set through
    /// SetupSeeMoreButton.
    /// </summary>
    public void SeeMore() {
        if(seeMoreAction != null) {
            GlobalManager.PlaySFX(click_sfx);
            seeMoreAction();
        }
    }

    /// <summary>
    /// An id is kept only if it has the sequence-file attribute for the current mode and
    /// difficulty, or if this is the ComingSoon row in YouTube mode. Filling stops after MAX_ITEMS
    /// kept items, and rowItems is replaced on each call.
    /// </summary>
    public void AddItems(List<string> productIds) {
        int count = 0;
        rowItems = new List<SongSelectFeaturedRowItem>();
        foreach(string productId in productIds) {
            if(ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)) || (songFilter == SongFilter.ComingSoon && TheGame.IsYoutubeMode())) {
                SongSelectFeaturedRowItem newItem = AddItem();
                newItem.SetProductId(productId);
                // A zero-padded index such as "0003" is put in front of the name, so name order
                // follows list order.
                newItem.gameObject.name = count.ToString("0000") + newItem.gameObject.name;

                rowItems.Add(newItem);

                ++itemsCount;
                if(++count == MAX_ITEMS) {
                    break;
                }
            }
        }

        itemsGrid.repositionNow = true;
    }

    private SongSelectFeaturedRowItem AddItem() {
        SongSelectFeaturedRowItem item = (SongSelectFeaturedRowItem)GameObject.Instantiate(rowItem_prefab);
        // This back reference lets the item report presses and reach pregameCloseAction.
        item.GetComponent<SongSelectFeaturedRowItem>().featuredRow = this;
        item.transform.SetParent(itemsGrid.transform, false);
        item.transform.localScale = Vector3.one;
        return item;
    }
    
    // for Left
    private void MoveLeft() {
        snapIndex -= 2;
    }

    // for Right
    private void MoveRight() {
        snapIndex += 2;
    }

    /// <summary>
    /// Picks the column whose snap position is closest to the grid's x. With cellWidth 200, x -330
    /// and four columns, the distances are 330, 130, 70 and 270, so it returns 2. It also stores
    /// the result in snapIndex, and returns 0 before any items exist.
    /// </summary>
    public int FindSnapItem() {
        if(rowItems == null) {
            return 0;
        }

        float minValue = float.MaxValue;
        snapIndex = 0;
        for(int i = 0; i < itemInRow; ++i) {
            float temp = Mathf.Abs(itemsGrid.transform.localPosition.x - (-itemsGrid.cellWidth * i));
            if(temp < minValue) {
                minValue = temp;
                snapIndex = i;
            }
        }
        return snapIndex;
    }
    
    /// <summary>
    /// Called from an item on press and release; restarting the delay holds off the snap until 0.2
    /// s after release.
    /// </summary>
    public void SetDragging(bool isPress) {
        isDragging = isPress;
        delay = .2f;
    }


    private void Update() {
        // For example, 5 items with the banner on give ceil(2.5 + 1) = 4 columns.
        itemInRow = Mathf.CeilToInt((rowItems != null ? rowItems.Count / 2f : 0) + (isBannerOn ? 1 : 0));

        if(!isDragging) {
            // The delay counts down while the row is not pressed. When it runs out, the snap
            // column is computed once (float.MinValue marks that it is done), and the grid then
            // moves 20% of the way toward it each frame.
            if(delay >= 0) {
                delay -= Time.deltaTime;
            } else {
                if(delay > float.MinValue) {
                    snapIndex = FindSnapItem();
                    delay = float.MinValue;
                }
                Vector3 startPos = itemsGrid.transform.localPosition;
                // Keeps the snap within the last full page: 6 columns with 3 visible allow at most
                // 3, and fewer columns than visible give 0.
                if(snapIndex >= ((itemInRow - itemsPerRow) >= 0 ? itemInRow - itemsPerRow : 0)) {
                    snapIndex = (itemInRow - itemsPerRow) >= 0 ? itemInRow - itemsPerRow : 0;
                }

                if(snapIndex <= 0) {
                    snapIndex = 0;
                }
                itemsGrid.transform.localPosition = Vector3.Lerp(startPos, new Vector3(-itemsGrid.cellWidth * snapIndex, startPos.y, startPos.z), .2f);
            }
        }



        if(rowItems != null) {
            // Both bounds are checked against the position read before either move: the grid eases
            // right if it is past the last page, and left if it is past zero.
            targetX = -itemsGrid.cellWidth * ((itemInRow - itemsPerRow) >= 0 ? itemInRow - itemsPerRow : 0);
        }
        Vector3 currPos = itemsGrid.transform.localPosition;
        if(currPos.x < targetX) {
            itemsGrid.transform.localPosition = Vector3.Lerp(currPos,new Vector3(targetX, currPos.y, currPos.z),.2f);
        }

        if(rowItems != null) {
            targetX = itemsGrid.cellWidth * 0;
        }
        if(currPos.x > targetX) {
            itemsGrid.transform.localPosition = Vector3.Lerp(currPos, new Vector3(targetX, currPos.y, currPos.z), .2f);
        }


        // The right arrow shows until the grid is within 0.25 units of the last page; the left
        // arrow shows once the grid has scrolled left by more than a quarter cell.
        arrowRight.gameObject.SetActive(currPos.x >= -itemsGrid.cellWidth * (itemInRow - itemsPerRow) + .25f);
        arrowLeft.gameObject.SetActive(currPos.x <= itemsGrid.cellWidth * -.25f);

        // Visible columns are the line width divided by cellWidth, halved and rounded up: a width
        // of 1000 and cells of 200 give ceil(2.5) = 3. This runs after the clamps above, so they
        // use the previous frame's value.
        itemsPerRow = Mathf.CeilToInt(line.transform.localScale.x / itemsGrid.cellWidth / 2);
        if(itemInRow <= itemsPerRow && !setArrowFlag) {
            setArrowFlag = true;
            arrowRight.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Repositions at once so the banner's column is laid out in the grid.
    /// </summary>
    public void ActiveBanner(bool value) {
        isBannerOn = value;
        itemsGrid.Reposition();
    }
}
