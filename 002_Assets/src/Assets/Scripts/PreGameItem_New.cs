/*
 * A single selectable tile on the pre-game screen, holding either a purchasable or owned
 * conversion item or a skin. Setup with a conversion works out whether the item is permanent, free
 * to use and what must be exchanged at game start. Setup with a skin sets the icon and may switch
 * the tile on at once. Clicks go through ToggleCall, then TryToggle, then DoToggle. TryToggle
 * switches off every other tile in the scene that is mutually exclusive and on, and DoToggle flips
 * the state, previews the remaining count and notifies the manager.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
 
public class PreGameItem_New : MonoBehaviour
{

    [NonSerialized]
    public PreGameItemManager preGameItemManager;

    public GameObject selectedBGImage;
    public GameObject selectedArrowImage;
	
    public GameObject itemImage;
    public GameObject itemAmountObj;
    public UnityEngine.UI.Text itemAmountText;
    public UnityEngine.UI.Text itemNumText;
	
	public ConversionKey itemType;
	
	/// <summary>
	/// Stock read in Setup: for permanent items a negative value means unlocked, for consumables it
	/// is the owned count.
	/// </summary>
	private bool isPermanent;
	private int price;
	private int startAmount;
	private int amount;
	
	public int Amount { get { return amount; } }
	
	public bool IsSkin { get { return skin != null; } }

    public bool IsPermanentItem { get { return isPermanent; } }
    public bool IsPermanentItemUnlocked { get { return isPermanent && startAmount < 0; } }
    /// <summary>
    /// True for a consumable with stock above zero, or for an unlocked permanent item.
    /// </summary>
    public bool IsFreeToUse { get { return (!IsPermanentItem && startAmount > 0) || IsPermanentItemUnlocked; } }

    public bool ToggledOn { get; private set; }

	DdbItem skin;
    public string skinID {
        get {
            return skin == null ? null : skin.GetHashKey();
        }
    }
    public Conversion OriginalConversion { get; private set; }
    /// <summary>
    /// Holds the purchase conversion when the item is not free to use, then the use conversion when
    /// the table marks it as auto-used on start. It can be empty.
    /// </summary>
    public Conversion[] ConversionForStartGameExchange { get; private set; }

    // Use this for initialization
    void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {
    }
    
    
    /// <summary>
    /// The sound follows the state after ToggleCall, so it plays the back sound when a VIP skin
    /// refuses to toggle.
    /// </summary>
    public void Click()
    {
        ToggleCall();
        

        if (this.ToggledOn)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        }
        else
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
        }
    }
	
public PreGameItemMeta GeneratePreGameItemMeta()
{
    //Skin
    if (IsSkin)
    {
		// Skin metadata carries only the product id.
		return new PreGameItemMeta
		{
			IsSkin = true,
			SkinProductId = skin.GetHashKey()
		};
    }
	//Item
	else
	{
        Conversion conversion = this.OriginalConversion;
		PreGameItemMeta item;

		item = new PreGameItemMeta();
		item.itemConversion = ConversionAttribute.From(conversion.Output.conversionKey, (int?)conversion.Output.triggers);
		item.buyConversion = conversion;
		item.autoUseOnGameStart = ConversionsTable.Instance.AutoUseOnGameStart(ref conversion);
		return item;
	}
}

    public void Setup(ref Conversion conversion)
    {
        OriginalConversion = conversion;
        this.itemType = conversion.Output.conversionKey;
        this.isPermanent = ConversionsTable.Instance.IsPermanent(ref conversion);
        this.startAmount = conversion.OutputCurrentAmount;
        this.amount = this.startAmount;
        this.price = conversion.InputValue;
        List<Conversion> onGameStartList = new List<Conversion>();
		itemAmountText.text = startAmount.ToString();
		// Items not yet owned must be bought when the game starts, so the purchase itself is
		// queued.
		if (!this.IsFreeToUse)
		{
			onGameStartList.Add(conversion);
		}
		if (ConversionsTable.Instance.AutoUseOnGameStart(ref conversion))
		{
			onGameStartList.Add(conversion.GenerateUseOutputConversion());
		}
		ConversionForStartGameExchange = onGameStartList.ToArray();
		// Unlocked permanent items have no meaningful count, so the amount badge is hidden.
		if (this.IsFreeToUse && this.IsPermanentItem && this.IsPermanentItemUnlocked)
		{
			itemAmountObj.SetActive(false);
		}
        selectedBGImage.SetActive(ToggledOn);
        selectedArrowImage.SetActive(ToggledOn); 
	}

	public void Setup(DdbItem skin)
	{
        this.skin = skin;
        //Banner treatment
        string sponsorSkinID = AppRegionMeta.Active.GetSponsor(TheGame.LevelId).ThemeId;
        string postfix=string.Empty;
        if (!string.IsNullOrEmpty(sponsorSkinID) && (sponsorSkinID == skin.GetHashKey()))
        {
            postfix = "SPONSORED";
        }
	else if (ProductsTable.Instance.IsFreeSkinForVIPOnly(skin.GetHashKey()))
	{
	    postfix = "VIP";
        }
		itemAmountObj.SetActive(false);
		itemImage.GetComponent<ProductIconNewUI>().Set(skin.GetHashKey());
		
		// Setup passes true so that no VIP dialog is shown while tiles are being built.
		if (IsValidToggle(true))
		{
			string curTheme = UserTheme.LastSelectedTheme;
			
			//if it's vip skin but user is not vip
			if (!string.IsNullOrEmpty(curTheme) && ProductsTable.Instance.IsFreeSkinForVIPOnly(curTheme) && !VIPManagerInstance.Instance.IsActive())
			{
				curTheme = null;
			}
			
			//if user has default theme in prefs, but not this skin. without this, it will be impossible to change skin.
			//because the selected skin will never be toggled off because the default skin is on.
			//in other word: default skin will never be turned off.
			if ((!ToggledOn && curTheme == skin.GetHashKey()) || string.IsNullOrEmpty(curTheme))
			{
				ToggleCall();
			}
		}
		
        selectedBGImage.SetActive(ToggledOn);
        selectedArrowImage.SetActive(ToggledOn); 
	}

	bool IsToggleAble {
		get {
			if (IsFreeToUse) {
				return true;
			}
			if (startAmount == 0) {
				return false;
			}
			return true;
		}
	}
	
	bool IsValidToggle(bool dontShowDialog=false)
	{
		// Only VIP-only skins can be refused. Every other tile is always valid.
		if (IsSkin && ProductsTable.Instance.IsFreeSkinForVIPOnly(skin.GetHashKey()))
		{
			bool isVIPThemeValid = ProductsTable.Instance.IsFreeSkinForVIPValidToUse(skin.GetHashKey());
			
			if (!isVIPThemeValid && !dontShowDialog)
			{
				VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.ExclusiveContents
				                   , "PreGame_Skin");
			}
			
			return isVIPThemeValid;
		}
		
		return true;
	}

    public void ToggleCall()
    {
		if (IsSkin && !IsValidToggle())
		{
			return;
		}
		
		TryToggle();
	}
	
	public void TryToggle()
	{
		// Scans every PreGameItem_New in the scene, not just the tiles of one manager, so
		// exclusivity holds across both rows.
		PreGameItem_New[] items = GameObject.FindObjectsOfType<PreGameItem_New>();

        Conversion otherConversion = OriginalConversion;
        foreach (PreGameItem_New item in items) {
            if (item == this) {
                continue;
            }
            if(item.OriginalConversion.IsMutuallyExclusiveWith(ref otherConversion))
            {
                if (item.ToggledOn) {
                    item.DoToggle();
                }
            }
        }
        DoToggle();
	}

    void DoToggle()
    {
        ToggledOn = !ToggledOn;
        selectedBGImage.SetActive(ToggledOn);
        selectedArrowImage.SetActive(ToggledOn);
        // Only free consumables preview their count: checking one uses a unit and unchecking one
        // returns it. For example, stock 3 shows 2 while it is checked. The display is capped at
        // 99.
        if (IsFreeToUse && !IsPermanentItem) {
            if (ToggledOn) {
                amount -= 1;
            } else {
                amount += 1;
            }
            itemAmountText.text = Mathf.Min(amount, 99).ToString("n0");
        }
		// Tiles built from a conversion get their manager after Setup, so the null check covers
		// toggles that run before that.
		if (preGameItemManager != null) {
			preGameItemManager.OnItemCheck(this, ToggledOn);
		}
    }
}
