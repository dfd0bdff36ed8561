/*
 * Shows a product's icon in a Unity UI RawImage and tints an optional rarity frame. Set stores the
 * id, applies the theme's rarity color, aborts any pending download, shows black and resets the
 * load flag. After visibility is reported, Update calls TryLoadIcon, which starts one download and
 * shows the loading object. On completion the graphic is assigned, and the loading object is
 * hidden only if that transaction is still current. This component destroys its downloaded texture
 * on replacement and on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProductIconNewUI : MonoBehaviour
{
    public ProductControl productControl;
    public RawImage Icon;
    public Image rarityFrame;

    public MeshRenderer dummyRenderer;
    public GameObject loading;

    private LevelDownloadTransaction downloadIcon = null;
    private bool iconTriedLoad = false;
    private Texture2D iconTexture;

    private string ProductID;
    public string ProductId { get { return ProductID; } }

    /// <summary>
    /// Becomes true through OnBecameVisible, or directly in Set when there is no dummy renderer to
    /// report visibility.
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

    public void Set(string productId)
    {
        ProductID = productId;

        if (dummyRenderer == null) {
            becameVisible = true;
        }

        // Rarity is looked up from the theme table for the same id before the icon is reset.
        SetupForThemeRarity(Theme.Get(productId).Rarity);

        if (downloadIcon != null) {
            downloadIcon.Abort();
            downloadIcon = null;
        }

        // A black placeholder is shown until the new download finishes.
        Icon.texture = Texture2D.blackTexture;

        if (iconTexture != null) {
            Destroy(iconTexture);
            iconTexture = null;
        }

        // Cleared so that Update will attempt a load for the new id.
        iconTriedLoad = false;
    }

    private void OnBecameVisible()
    {
        becameVisible = true;
    }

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

    /// <summary>
    /// Rarities 1 to 4 each pick a different color from ColorPicker row H; any other value leaves
    /// the frame color unchanged, and nothing happens without a frame.
    /// </summary>
    public void SetupForThemeRarity(int rarity)
    {
        if (rarityFrame != null) {
            switch (rarity) {
            case 1:
                rarityFrame.color = ColorPicker.GetColor(ColorPickerIndex.H, ColorPickerIndex.A, true);
                break;
            case 2:
                rarityFrame.color = ColorPicker.GetColor(ColorPickerIndex.H, ColorPickerIndex.B, true);
                break;
            case 3:
                rarityFrame.color = ColorPicker.GetColor(ColorPickerIndex.H, ColorPickerIndex.C, true);
                break;
            case 4:
                rarityFrame.color = ColorPicker.GetColor(ColorPickerIndex.H, ColorPickerIndex.D, true);
                break;
            default:
                break;
            }
        }
    }

    private void TryLoadIcon()
    {
        if (iconTriedLoad) {
            return;
        }

        iconTriedLoad = true;
        // The key depends on product type: "icon" for Level, "skinicon" for Skin, empty otherwise;
        // the same key selects both the requested file and the graphic read back.
        string graphicsKey = string.Empty;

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
                    Icon.texture = iconTexture;
                    Icon.enabled = true;
                }
            }

            // A stale callback from an aborted transaction does not clear downloadIcon or hide the
            // loading object.
            if (downloadIcon == t) {
                downloadIcon = null;
                if (loading != null) {
                    loading.SetActive(false);
                }
            }
        }, new string[] { GameModeKeys.GetGraphicFileKey(graphicsKey) });
    }

    /// <summary>
    /// Aborts any download still running and destroys the texture this component created.
    /// </summary>
    void OnDestroy()
    {
        if (downloadIcon != null) {
            downloadIcon.Abort();
        }

        Icon.texture = null;
        if (iconTexture != null) {
            Destroy(iconTexture);
            iconTexture = null;
        }
    }
}
