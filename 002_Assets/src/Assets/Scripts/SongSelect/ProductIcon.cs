/*
 * Lazily loads a product's icon texture for an NGUI UITexture, only once the icon is visible. Set
 * stores the product id, cancels any pending download, shows a black texture and allows a fresh
 * load. Update then starts TryLoadIcon once visibility is reported, and that load is attempted
 * once per Set. The downloaded texture belongs to this component and is destroyed when replaced or
 * when the component is destroyed.
 */
using UnityEngine;

public class ProductIcon : MonoBehaviour
{
    public ProductControl productControl;
    public UITexture Icon;
    public MeshRenderer dummyRenderer;
    public GameObject loading;

    private LevelDownloadTransaction downloadIcon = null;
    private bool iconTriedLoad = false;
    private Texture2D iconTexture;

    private string ProductID;
    public string ProductId { get { return ProductID; } }

    /// <summary>
    /// Set by the renderer visibility callback, or immediately in Set when no dummy renderer is
    /// assigned.
    /// </summary>
    private bool becameVisible = false;

    void Start()
    {
        if (productControl != null) {
            ProductID = productControl.ProductId;
        }

        if (loading != null) {
            loading.SetActive(false);
        }
    }

    /// <summary>
    /// Aborts and forgets any in-flight download before resetting, so its completion no longer
    /// counts as the current transaction.
    /// </summary>
    public void Set(string productId)
    {
        ProductID = productId;

        if (dummyRenderer == null) {
            becameVisible = true;
        }

        if (downloadIcon != null) {
            downloadIcon.Abort();
            downloadIcon = null;
        }

        Icon.mainTexture = Texture2D.blackTexture;

        if (iconTexture != null) {
            Destroy(iconTexture);
            iconTexture = null;
        }

        iconTriedLoad = false;
    }

    private void OnBecameVisible()
    {
        becameVisible = true;
    }

    /// <summary>
    /// Polls every frame until one load attempt has started, then returns early.
    /// </summary>
    private void Update()
    {
        if (iconTriedLoad) {
            return;
        }

        if (becameVisible) {
            if (!string.IsNullOrEmpty(ProductID)) {
                TryLoadIcon();
            }
        }
    }

    private void TryLoadIcon()
    {
        if (iconTriedLoad) {
            return;
        }

        iconTriedLoad = true;
        string graphicsKey = string.Empty;

        // Levels use the "icon" graphic and skins "skinicon"; other product types request an empty
        // key.
        if (ProductsTable.Instance.GetProductType(ProductID) == "Level") {
            graphicsKey = "icon";
        }else if (ProductsTable.Instance.GetProductType(ProductID) == "Skin") {
            graphicsKey = "skinicon";
        }

        if (loading != null) {
            loading.SetActive(true);
        }

        downloadIcon = LevelDownloader.Download(ProductID, delegate (LevelDownloadTransaction t) {
            if (t.IsSuccess) {
                t.FinalizeDownload();
                Texture2D icon = t.GetDownloadedGraphic(graphicsKey);
                if (icon != null) {
                    iconTexture = icon;
                    Icon.mainTexture = iconTexture;
                    Icon.enabled = true;
                }
            }

            // Only the transaction still current hides the loading indicator, so a completion from
            // an aborted earlier download leaves a newer load's indicator alone.
            if (downloadIcon == t) {
                downloadIcon = null;
                if (loading != null) {
                    loading.SetActive(false);
                }
            }
        }, new string[] { GameModeKeys.GetGraphicFileKey(graphicsKey) });
    }

    /// <summary>
    /// Aborts an unfinished download and destroys the owned texture.
    /// </summary>
    void OnDestroy()
    {
        if (downloadIcon != null) {
            downloadIcon.Abort();
        }

        Icon.mainTexture = null;
        if (iconTexture != null) {
            Destroy(iconTexture);
            iconTexture = null;
        }
    }
}
