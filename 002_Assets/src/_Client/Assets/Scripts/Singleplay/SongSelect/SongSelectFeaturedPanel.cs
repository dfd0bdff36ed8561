/*
 * Runs the featured panel. Start creates one featured row from itemRowPrefab under content, and
 * every Show after the first refreshes the rows. A banner carousel can be placed inside the first
 * row: ShowBanner builds it once, with bannerCamera rendering into a RenderTexture that a
 * UITexture in the row's grid displays, while HideBanner only switches it off. Update stretches
 * the dragger collider every frame over the rectangle between the leftTop and rightBottom anchors.
 * The banner code reads rowList[0], so it needs a row to exist first.
 */
using UnityEngine;
using System.Collections.Generic;

public class SongSelectFeaturedPanel : MonoBehaviour {
    public SongSelectScreen songSelectScreen;
    public BoxCollider dragger;
    public UIAnchor leftTop;
    public UIAnchor rightBottom;
    public UITable table;
    public GameObject itemRowPrefab;
    public Transform content;

    /// <summary>
    /// Start appends to this serialized list, so rows assigned in the inspector stay ahead of the
    /// created one, and rowList[0] is whichever row comes first.
    /// </summary>
    public List<SongSelectFeaturedRow> rowList;
    public UIDraggableCamera dragCamera;

    public GameObject bannerPrefab;
    public Camera bannerCamera;
    public GameObject bannerRoot;
    public SongSelectBannerTable bannerTable;

    private RenderTexture render;
    private GameObject featuredBanner;
    private UITexture featuredBannerTexture;
    /// <summary>
    /// The first Show skips the refresh because each item already ran RefreshUI when its product id
    /// was set.
    /// </summary>
    private bool firstShow = true;

	private void Awake () {
	}

	private void Start () {
        // The loop body runs once, so exactly one row is added.
        for (int i = 0; i < 1; i++) {
            rowList.Add(AddRow());
		}
	}

    private SongSelectFeaturedRow AddRow() {
        GameObject instance = Instantiate(itemRowPrefab);
        // The false argument keeps the prefab's local transform relative to content.
        instance.transform.SetParent(content, false);
        SongSelectFeaturedRow row = instance.GetComponent<SongSelectFeaturedRow>();
        row.pregameCloseAction = () => {
            songSelectScreen.ResetUI();
        };
        // Repositioned at once so the new row is laid out in the table.
        table.Reposition();
        return row;
    }

    public void Show() {
        if(firstShow) {
            firstShow = false;
        } else {
            foreach(SongSelectFeaturedRow row in rowList) {
                row.RefreshUI();
            }
        }

        this.gameObject.SetActive(true);

        // This only brings back a banner that already exists; the banner is first built in
        // SetUpBanner.
        if (featuredBanner != null) {
            ShowBanner();
        }
    }

    public void Hide() {
        // The banner is hidden before the panel is deactivated, which also disables the banner
        // camera.
        if (featuredBanner != null) {
            HideBanner();
        }

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Centers the dragger between the anchors and scales it to their difference. For example,
    /// leftTop (-400, 300) and rightBottom (400, -300) give center (0, 0) and scale (800, -600, 1).
    /// </summary>
    private void Update() {
        Vector2 localPos = new Vector2();
        localPos.x = rightBottom.transform.localPosition.x - leftTop.transform.localPosition.x;
        localPos.y = rightBottom.transform.localPosition.y - leftTop.transform.localPosition.y;
        Vector2 colCenter = new Vector2();
        colCenter.x = leftTop.transform.localPosition.x + localPos.x * 0.5f;
        colCenter.y = leftTop.transform.localPosition.y + localPos.y * 0.5f;
        dragger.transform.localPosition = new Vector3(colCenter.x, colCenter.y, 0);
        dragger.transform.localScale = new Vector3(localPos.x, localPos.y, 1);
    }

    /// <summary>
    /// Hands the banner data to the table and builds or shows the banner only while the panel is
    /// active.
    /// </summary>
    private void SetUpBanner(BannerInfo[] info) {
        bannerTable.SetUp(info);

        if(gameObject.activeSelf) {
            ShowBanner();
        }
    }

    private void ShowBanner() {
        // Built only once; later calls just re-enable the existing objects.
        if (featuredBanner == null) {
            featuredBanner = GameObject.Instantiate(bannerPrefab);
            featuredBanner.transform.SetParent(rowList[0].itemsGrid.transform, false);
            featuredBanner.name = "000_Banner";
            featuredBannerTexture = featuredBanner.GetComponentInChildren<UITexture>();
            // Drags on the banner move the banner table, and clicks reach OnClickBanner on this
            // panel by name through UIButtonMessage.
            UIButtonMessage button = featuredBanner.GetComponentInChildren<UIButtonMessage>();
            UIDragObject drag = featuredBanner.GetComponentInChildren<UIDragObject>();
            drag.target = bannerTable.transform;
            bannerTable.bannerItemDrag = drag;
            button.target = this.gameObject;
            button.functionName = "OnClickBanner";

            // Sized to the camera's pixel dimensions with a 24-bit depth buffer; the camera
            // renders the banners into it and the UITexture shows the result inside the row.
            render = new RenderTexture(bannerCamera.pixelWidth, bannerCamera.pixelHeight, 24);
            bannerCamera.targetTexture = render;
            featuredBannerTexture.mainTexture = render;
            
            bannerTable.SetShowIndex(featuredBanner.GetComponentInChildren<FeaturedBannerItem>());
        }
        
        bannerCamera.enabled = true;
        bannerRoot.SetActive(true);
        featuredBanner.SetActive(true);

        // Tells the row that the banner takes up one extra column in its scroll range.
        rowList[0].ActiveBanner(true);

        bannerTable.table.repositionNow = true;
    }

    private void HideBanner() {
        if(featuredBanner == null) {
            return;
        }

        // Hiding keeps the banner objects and render texture for reuse; disabling the camera stops
        // it from rendering.
        bannerCamera.enabled = false;
        bannerRoot.SetActive(false);
        featuredBanner.SetActive(false);

        rowList[0].ActiveBanner(false);
    }

    /// <summary>
    /// Called by name from the banner's UIButtonMessage and forwarded to the banner table.
    /// </summary>
    private void OnClickBanner() {
        bannerTable.OnClick();
    }
}
