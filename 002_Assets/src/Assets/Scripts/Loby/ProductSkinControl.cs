/*
 * Fills one shop list entry for a skin from a DdbItem and the shared product, inventory and
 * favorite tables, and passes its buttons on to ThemeShopManager. SetData stores the item and runs
 * ReLoadData, which works out ownership, prices, purchasability, favorite visibility and rarity
 * colors, then applies the level lock through CheckLVRequire. SkinInfoControl reads the public
 * fields this sets (isOwned, isPurchasable, isShowFavoriteToggle, isSetFavorite, rare,
 * description) to fill the detail panel, so ReLoadData must run before the entry is selected.
 * Update switches between a loading spinner and the icon each frame.
 */
using UnityEngine;

public class ProductSkinControl : MonoBehaviour
{
    public UILabel skinName;
    public UILabel skinRareType;
    public UILabel tpPriceLabel;
    public UILabel tcPriceLabel;
    public UITexture skinBG;
    public UISprite skinIconFrame;
    public GameObject vipIcon;
    public GameObject featuredIcon;
    public GameObject favoriteIcon;
    public GameObject favoriteFrame;
    public GameObject Owned;
    public UITable iconTable;
    public Texture[] skinBGList;
    public UIGrid priceTable;
    public GameObject tpPriceObject;
    public GameObject tcPriceObject;
    public ProductIcon skinProductIcon;
    public SkinInfoControl skinInfoControl;
    public ThemeShopManager themeShopManager;
    public GameObject loadingIcon;
    public GameObject buyButton;
    public GameObject abilityIcon;
    public NGUIToggle toggle;
    public bool isOwned = false;
    public bool isFree = false;
    public bool isPurchasable = false;
    public bool isShowFavoriteToggle = false;
    public bool isSetFavorite = false;
    public string description;
    public int rare;
    [SerializeField] public AudioClip sfx_select = null;
    [SerializeField] public AudioClip sfx_checkFav = null;
    [SerializeField] public AudioClip sfx_uncheckFav = null;

    /// <summary>
    /// Set only through SetData; while it is null, ReLoadData returns without touching the UI.
    /// </summary>
    DdbItem skinData = null;
    public GameObject notiIcon;
    public UISprite rareLabelBG;
    public GameObject skinLocked;
    public UILabel lvLabel;
    public GameObject fragmentRoot;
    public UISprite fragmentIcon;
    public UILabel fragmentAmount;

    public void SetData(DdbItem data)
    {
        skinData = data;
        ReLoadData();
    }
    
    public void ShowNotiIcon(bool isShow)
    {
        notiIcon.SetActive(isShow);
    }

    /// <summary>
    /// Every shown value is recomputed from the tables by the item's hash key, so calling this
    /// again picks up current ownership and favorite state.
    /// </summary>
    public void ReLoadData()
    {
        if (skinData == null) { return; }
        string productKey = skinData.GetHashKey();
        abilityIcon.SetActive(false);
        PreGameItemMeta[] abilities = ProductsTable.Instance.GetSkinAbilities(productKey);
        // The ability badge appears if at least one ability has no trigger count or a positive
        // one; abilities with 0 triggers alone leave it hidden.
        foreach (var p in abilities)
        {
            if (p.triggers == null || p.triggers > 0)
            {
                abilityIcon.SetActive(true);
            }
        }

        gameObject.name = productKey;
        skinProductIcon.Set(productKey);

        skinName.text = ProductsTable.Instance.GetDisplayName(productKey);
        string skinRare = skinData.GetAttribute("Rarity");
        // A missing Rarity attribute gives -1, which leads to the grey label color and a lookup
        // for skin_bg_-1; a non-numeric value makes int.Parse throw.
        rare = (skinRare != null ) ? int.Parse(skinRare) : -1;
        string rareDesc = ThemeShopManager.GetRareDisplayName(rare);
        string rareName = rareDesc;
        SetFrameColor(rare);
        skinRareType.text = rareName;
        skinBG.mainTexture = GetSkinBG(rare);
        
        //favorite icon
        favoriteIcon.SetActive(true);
        favoriteFrame.SetActive(true);

        // tp & tc price
        int tpPrice = ProductsTable.Instance.GetSkinPurchaseTPPrice(productKey);
        int tcPrice = ProductsTable.Instance.GetSkinPurchaseTCPrice(productKey);

        
        isOwned = InventoryTable.Instance.HasProduct(productKey);
        // If a currency cannot buy the skin, its price object is hidden, and priceTable.Reposition
        // then closes the gap in the grid.
        if(ProductsTable.Instance.IsTPPurchasableSkin(productKey))
        {
            tpPriceLabel.text = tpPrice.ToString("N0");
        }
        else
        {
            tpPriceObject.SetActive(false);
        }

        if(ProductsTable.Instance.IsTCPurchasableSkin(productKey))
        {
            tcPriceLabel.text = tcPrice.ToString("N0");
        }
        else
        {
            tcPriceObject.SetActive(false);
        }
        
        priceTable.Reposition();
        
        var isVIPOnly = ProductsTable.Instance.IsFreeSkinForVIPOnly(productKey);
        
        vipIcon.SetActive(isVIPOnly);     
        featuredIcon.SetActive(ProductsTable.Instance.IsFeatured(false, productKey));
        Owned.SetActive(isOwned);

        isFree = ProductsTable.Instance.IsFreeSkin(productKey);
        // The skin is buyable if at least one currency is accepted and it is not free for VIP
        // only; for example, a TC-priced VIP-only skin is not purchasable.
        isPurchasable = (ProductsTable.Instance.IsTCPurchasableSkin(productKey)
                || ProductsTable.Instance.IsTPPurchasableSkin(productKey))
                && !ProductsTable.Instance.IsFreeSkinForVIPOnly(productKey);
        
        // This local shadows the toggle field used by OnSelectItem. Its id carries the product key
        // that OnClickFavorite and CallLockTheme read back.
        var toggle = favoriteIcon.GetComponent<NGUIToggle>();
        toggle.id = productKey;
        
        if (!isOwned && isPurchasable)
        {
            var theme = Theme.Get(productKey);

            if (fragmentRoot != null)
            {
                if (theme.IsFragmentExchangable)
                {
                    fragmentRoot.SetActive(true);
                    // A rarity outside 1 to 4 leaves whatever sprite was assigned before.
                    switch (theme.Rarity){
                    case 1:
                        fragmentIcon.spriteName = "iconFragment_common";
                        break;
                    case 2:
                        fragmentIcon.spriteName = "iconFragment_uncommon";
                        break;
                    case 3:
                        fragmentIcon.spriteName = "iconFragment_rare";
                        break;
                    case 4:
                        fragmentIcon.spriteName = "iconFragment_legendary";
                        break;
                    }
                    // NGUI color codes show the owned count in cyan and the slash and required
                    // count in white; for example, 3 owned of 10 renders as 3/10.
                    fragmentAmount.text = "[00EAFF]"+theme.Fragment.AmountOwn.ToString()+"[FFFFFF]/"+theme.Fragment.AmountRequiredToExchange.ToString();
                }
                else
                {
                    fragmentRoot.SetActive(false);
                }
            }
            
            buyButton.SetActive(true);
        }
        else
        {
            buyButton.SetActive(false);
            if (fragmentRoot != null)
            {
                fragmentRoot.SetActive(false);
            }
        }
        
        // Only owned, free or VIP-only skins may be favorites. Any other skin has its favorite
        // controls hidden and is removed from the manager's favorites.
        if (isOwned || isFree || isVIPOnly)
        {
            isShowFavoriteToggle = true;
            favoriteIcon.SetActive(true);
            favoriteFrame.SetActive(true);
            isSetFavorite = themeShopManager.IsThemeFavorite(productKey);
            toggle.SetToggle(isSetFavorite);
            iconTable.Reposition();
        }
        else
        {
            favoriteIcon.SetActive(false);
            favoriteFrame.SetActive(false);
            isShowFavoriteToggle = false;
            themeShopManager.RemoveFavorite(productKey);
        }

        
        description = ProductsTable.Instance.GetDescription(productKey);

        Color defaultColor;
        defaultColor = new Color();
        // The four known rarities get fixed label colors; anything else, including -1, gets grey.
        switch (rare)
        {
            case 1:
                ColorUtility.TryParseHtmlString("#5F6D9AFF", out defaultColor);
                break;
            case 2:
                ColorUtility.TryParseHtmlString("#469DEFFF", out defaultColor);
                break;
            case 3:
                ColorUtility.TryParseHtmlString("#F5B92FFF", out defaultColor);
                break;
            case 4:
                ColorUtility.TryParseHtmlString("#E1940BFF", out defaultColor);
                break;
            default:
                ColorUtility.TryParseHtmlString("#8A8A8AFF", out defaultColor);
                break;
        }

        rareLabelBG.color = defaultColor;

        CheckLVRequire(productKey);

    }

    /// <summary>
    /// Locks the entry when the account level is below the skin's minimum, unless the skin is
    /// already a favorite. For example, required 10 at level 7 shows LV.10 and hides the favorite
    /// controls. It runs last in ReLoadData so the lock overrides the favorite setup above.
    /// </summary>
    void CheckLVRequire(string skinId)
    {
        int reqLV = ProductsTable.Instance.GetMinimumLevelRequired(skinId);
        if ((reqLV > AccountPortal.CurrentAccountLevel) && !themeShopManager.IsThemeFavorite(skinId) )//skin level lock
        {
            lvLabel.text = "LV." + reqLV;
            skinLocked.SetActive(true);
            favoriteFrame.gameObject.SetActive(false);
            favoriteIcon.gameObject.SetActive(false);
        }
        else
        {
            skinLocked.SetActive(false);
        }
    }

    /// <summary>
    /// Looks for the texture named skin_bg_ plus the rarity, e.g. skin_bg_3; if none matches it
    /// returns null and skinBG has no texture.
    /// </summary>
    Texture GetSkinBG(int rareType)
    {
        foreach(Texture bg in skinBGList)
        {
            if(bg.name == "skin_bg_"+rareType)
            {
                return bg;
            }
        }
        return null;
    }

    void SetFrameColor(int rareType)
    {
        Color defaultColor;
        defaultColor = new Color();
        ColorUtility.TryParseHtmlString(ThemeShopManager.GetRareColorCode(rareType, true), out defaultColor);
        skinIconFrame.color = defaultColor;
    }

    /// <summary>
    /// The new favorite state is the inverse of the toggle's current isOn. The sound also depends
    /// on isOn: on plays sfx_checkFav and off plays sfx_uncheckFav. The level check runs again
    /// because a favorite skin is exempt from the lock.
    /// </summary>
    public void OnClickFavorite()
    {
        var toggle = favoriteIcon.GetComponent<NGUIToggle>();
        
        var isSetFavorite = ! toggle.isOn;
        if (!isSetFavorite)
        {
            GlobalManager.PlaySFX(sfx_checkFav);
        }
        else
        {
            GlobalManager.PlaySFX(sfx_uncheckFav);
        }
        themeShopManager.SetFavorite(this, toggle.id, isSetFavorite);
        CheckLVRequire(toggle.id);
    }

    public void CallLockTheme()
    {
        var toggle = favoriteIcon.GetComponent<NGUIToggle>();
        themeShopManager.CallLockTheme(this, toggle.id);
    }
    
    public void OnClickBuy()
    {
        themeShopManager.BuySkin(skinData.GetHashKey());
    }

    /// <summary>
    /// Checked every frame: while skinProductIcon has no texture, the spinner shows and the empty
    /// icon is hidden.
    /// </summary>
    void Update()
    {
        if (skinProductIcon.Icon.mainTexture == null)
        {
            loadingIcon.SetActive(true);
            skinProductIcon.Icon.enabled = false;
        }
        else
        {
            loadingIcon.SetActive(false);
            skinProductIcon.Icon.enabled = true;
        }
    }
    /// <summary>
    /// Uses the inspector-assigned toggle field, not the favorite toggle. The select sound plays
    /// only when the entry is not already on.
    /// </summary>
    public void OnSelectItem()
    {
        if ( ! toggle.isOn)
        {
            GlobalManager.PlaySFX(sfx_select);
        }
        toggle.OnSelectToggle();
    }
}
