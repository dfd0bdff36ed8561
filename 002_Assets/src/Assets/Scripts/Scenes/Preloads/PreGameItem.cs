/*
 * Drives one selectable slot in the pre-game dialog, set up either as a skin through
 * Setup(DdbItem) or as a purchasable item through Setup(ref Conversion). parentDialog, itemTable
 * and description are not serialized and must be assigned before Setup, because skin setup may
 * already toggle and refresh the description. TryToggle applies the sponsor lock and the
 * affordability check, then switches off mutually exclusive slots. DoToggle then flips the state,
 * reserves stock or price, updates the dialog's trigger totals and notifies the table.
 * GeneratePreGameItemMeta and ConversionForStartGameExchange describe the choice that is passed on
 * for game start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PreGameItem : MonoBehaviour
{
    [System.NonSerialized]
    public PreGameDialog parentDialog;
    [System.NonSerialized]
    public PreGameItemTable itemTable;
    [System.NonSerialized]
    public PreGameDialogDescription description;

    public PriceWidget priceWidget;
    public UILabel amountLabel;
    public CurrencySprite icon;
    public UISprite frame;
    public UISprite checkSprite;
    public GameObject amountRoot;
    public GameObject permanentMarkRoot;

    public ProductIcon productIcon;
    public UISprite infoSprite;
	public UISprite vipSprite;
    public GameObject checkRoot;
    public GameObject lockRoot;

    public GameObject barBG;

	private DdbItem skin;

    private bool isPermanent;
	private ConversionKey itemType;
    private int price;
    private int startAmount;
    private int amount;
    public int Amount { get { return amount; } }

    public bool IsSkin { get { return skin != null; } }
    public bool IsPermanentItem { get { return isPermanent; } }
    /// <summary>
    /// A negative starting amount marks a permanent item as already owned.
    /// </summary>
    public bool IsPermanentItemUnlocked { get { return isPermanent && startAmount < 0; } }
    /// <summary>
    /// Non-permanent items are free while stock remains (startAmount 2 is free, 0 costs price).
    /// Permanent items are free only once unlocked.
    /// </summary>
    public bool IsFreeToUse { get { return (!IsPermanentItem && startAmount > 0) || IsPermanentItemUnlocked; } }
    public bool ToggledOn { get; private set; }
	public Conversion OriginalConversion { get; private set; }
	public Conversion[] ConversionForStartGameExchange { get; private set; }

    public PreGameItemMeta GeneratePreGameItemMeta()
    {
        if (IsSkin)
        {
			// Skin entries carry only the product id; the conversion fields keep their defaults.
			return new PreGameItemMeta { IsSkin = true, SkinProductId = skin.GetHashKey() };
        }
        else
        {
			Conversion cnv = OriginalConversion;
			// Item entries record the output key and trigger count, the conversion used to buy it,
			// and whether it is used automatically at game start.
			return new PreGameItemMeta
            {
				itemConversion = ConversionAttribute.From(cnv.Output.conversionKey, cnv.Output.triggers),
				buyConversion = cnv,
				autoUseOnGameStart = ConversionsTable.Instance.AutoUseOnGameStart(ref cnv)
            };
        }
    }

    public void Setup(DdbItem skin)
    {
		this.skin = skin;
        
        // Skins are shown through productIcon, so the currency icon is destroyed.
        Destroy(icon.gameObject);

		string info = string.Empty;
		string sponsoredThemeId = AppRegionMeta.Active.GetSponsor(TheGame.LevelId).ThemeId;

		// The level's sponsored theme is locked: the check is hidden, the lock is shown and the
		// bar is widened, and TryToggle refuses to deselect it once it is on.
		if(!string.IsNullOrEmpty(sponsoredThemeId) && sponsoredThemeId == skin.GetHashKey())
		{
			checkRoot.SetActive(false);
			lockRoot.SetActive(true);
			info = "[18FF74]SPONSORED";
            barBG.transform.localScale = new Vector3(160, barBG.transform.localScale.y, 0);
		}
		else if(ProductsTable.Instance.IsFreeSkinForVIPOnly(skin.GetHashKey()))
        {
			info = "[FCD200]VIP";
        }
        else
            barBG.SetActive(false);

        priceWidget.Setup(ConversionKey.None, info);

        permanentMarkRoot.SetActive(false);
        amountRoot.SetActive(false);
        
        checkSprite.gameObject.SetActive(ToggledOn);
        frame.spriteName = ToggledOn ? "slide_item_slot_active" : "slide_item_slot";

		productIcon.Set(skin.GetHashKey());
        productIcon.Icon.color = ToggledOn ? Color.white : new Color(1, 1, 1, 0.8f);

		if(!ProductsTable.Instance.IsFreeSkinForVIPOnly(skin.GetHashKey()))
        {
            Destroy(vipSprite.gameObject);
        }
		// CHECK FOR PREVIOUSLY USED THEME//
		if (IsValidToggle(true))
		{
            string lastSkin = UserTheme.LastSelectedTheme;
            // A remembered VIP-only theme counts as none while VIP is inactive.
            if (!string.IsNullOrEmpty(lastSkin) && ProductsTable.Instance.IsFreeSkinForVIPOnly(lastSkin) && !VIPManagerInstance.Instance.IsActive())
            {
                lastSkin = null;
            }

			// && binds tighter than ||, so this toggles when this skin is the remembered one and
			// still off, or whenever no usable remembered theme exists.
			if(!ToggledOn && lastSkin == skin.GetHashKey() || string.IsNullOrEmpty(lastSkin))
                ToggleCall();
		}

		string infoStr = GetInfoString();
		if(string.IsNullOrEmpty(infoStr))
		{
			// Slots with no description text hide the info marker.
			infoSprite.enabled = false;
		}
    }

	public void Setup(ref Conversion conversion)
    {
		Destroy(productIcon.gameObject);
		Destroy(vipSprite.gameObject);

        OriginalConversion = conversion;

		itemType = conversion.Output.conversionKey;
        isPermanent = ConversionsTable.Instance.IsPermanent(ref conversion);
        startAmount = conversion.OutputCurrentAmount;
        amount = startAmount;
        price = conversion.InputValue;

		// The purchase conversion is added only when the slot is not free, and the use conversion
		// only when the item auto-uses at start. A paid auto-use item therefore gives two entries,
		// and an owned item without auto-use gives none.
		List<Conversion> conversionsForStartGame = new List<Conversion>();

        if (!IsFreeToUse)
        {
			conversionsForStartGame.Add(conversion);
        }

        if ( ConversionsTable.Instance.AutoUseOnGameStart(ref conversion) )
        {
            conversionsForStartGame.Add( conversion.GenerateUseOutputConversion() );
        }
        
        ConversionForStartGameExchange = conversionsForStartGame.ToArray();

        if (IsFreeToUse)
        {
            string str = "";
            if (IsPermanentItem == false)
            {
				// Owned stock is shown capped at 99, so 150 reads (99).
				str += "[0BA8FF](" + Mathf.Min(amount, 99) + ")";
            }
            else if (IsPermanentItem && IsPermanentItemUnlocked)
            {
                permanentMarkRoot.SetActive(true);
                amountRoot.SetActive(false);

                str = "[18FF74](FREE)";
                priceWidget.Setup(ConversionKey.None, str);
            }
            priceWidget.Setup(ConversionKey.None, str);
        }
        else
        {
            priceWidget.Setup(conversion.Input, price);
        }

        checkSprite.gameObject.SetActive(ToggledOn);
        frame.spriteName = ToggledOn ? "slide_item_slot_active" : "slide_item_slot";

        icon.refSprite.color = ToggledOn ? Color.white : new Color(1, 1, 1, 0.8f);

        icon.Set(conversion.Output);

		string infoStr = GetInfoString();
		if(string.IsNullOrEmpty(infoStr))
		{
			infoSprite.enabled = false;
		}
    }

    /// <summary>
    /// Maps the price currency to the dialog's balance widget: ThapPoint goes to tpWidget and any
    /// other key to tcWidget.
    /// </summary>
    CurrencyWidget InputCurrencyWidget
    {
        get
        {
			var key = OriginalConversion.Input.conversionKey;
            switch(key)
            {
                case ConversionKey.ThapPoint:
                    return parentDialog.tpWidget;
                case ConversionKey.ThapCoin:
                default:
                    return parentDialog.tcWidget;
            }
        }
    }

    /// <summary>
    /// Free slots can always be turned on. Otherwise the balance is checked only when startAmount
    /// is 0; for example, a price of 50 against a biased value of 30 refuses.
    /// </summary>
    bool IsToggleAble
    {
        get
        {
            if (IsFreeToUse)
                return true;

            if (startAmount == 0)
            {
                if (InputCurrencyWidget.CurrentBiasedValue < price)
                    return false;
            }

            return true;
        }
    }

	/// <summary>
	/// Only VIP-only skins can fail, when ProductsTable reports them not usable. The VIP dialog is
	/// shown unless dontShowDialog is set.
	/// </summary>
	bool IsValidToggle(bool dontShowDialog = false)
	{
		if(IsSkin && ProductsTable.Instance.IsFreeSkinForVIPOnly(skin.GetHashKey()))
		{
			bool valid = ProductsTable.Instance.IsFreeSkinForVIPValidToUse(skin.GetHashKey());
			if(!valid && !dontShowDialog)
				VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.ExclusiveContents, "PreGame_Skin");
			return valid;
		}

		return true;
	}
	
	public void ToggleCall()
    {
		if(IsSkin && !IsValidToggle())
			return;
        TryToggle();
		// The description is refreshed even when TryToggle refused, so the panel shows this slot
		// either way.
		description.SetItem(this);
    }

	string GetInfoString()
	{
		return OriginalConversion.Output.Description;
	}

	void InfoCall()
    {
		string info = GetInfoString();
		if(!string.IsNullOrEmpty(info))
        {
            MsgBox.OK(OriginalConversion.Output.DisplayName,
                info,
                sprite: CurrencyHelper.GetSpriteName(OriginalConversion.Output, OriginalConversion.Index));
        }
        else
        {
            // With no description text, InfoCall falls back to toggling.
            ToggleCall();
        }
    }

    public void TryToggle()
    {
		var sponsorThemeId = AppRegionMeta.Active.GetSponsor(TheGame.LevelId).ThemeId;

		if(ToggledOn && IsSkin && !string.IsNullOrEmpty(sponsorThemeId) && sponsorThemeId == skin.GetHashKey())
		{
			Debug.Log("Cannot unselect sponsor theme.");
			return;
		}

		// Affordability is checked only when turning on. The generic texts replace XXXXX with the
		// currency name, while ThapPoint and ThapCoin use their own strings, and the buy option
		// opens the shop for that currency.
		if (!ToggledOn && !IsToggleAble)
        {
			string name = OriginalConversion.Input.DisplayName,
				msg = Locale.Strings.notEnoughName.Replace("XXXXX", name),
				buyMsg = Locale.Strings.notEnoughName_buy.Replace("XXXXX", name);

			if(OriginalConversion.Input.conversionKey == ConversionKey.ThapPoint)
			{
				msg = Locale.Strings.PreGameDialog_NotEnoughTP;
				buyMsg = Locale.Strings.PreGameDialog_NotEnoughTP_BuyButton;
			}
			else if(OriginalConversion.Input.conversionKey == ConversionKey.ThapCoin)
			{
				msg = Locale.Strings.PreGameDialog_NotEnoughTC;
				buyMsg = Locale.Strings.PreGameDialog_NotEnoughTC_BuyButton;
			}
                
			var shop = EasyShopHelper.GetAssumedShopType(OriginalConversion.Input.conversionKey);
			MsgBox.TwoOptions(name, msg, buyMsg, "[BDBDBD]" + Locale.Strings.cancel, 
				() => { ShopDialogNewUI.Show(shop); }, 
                null,
                hasExitButton: true);
			return;
        }

		// Every PreGameItem in the scene is scanned. Exclusive slots that are on are switched off
		// through DoToggle directly, which skips their sponsor and affordability checks, so their
		// refund and trigger removal happen before this slot charges.
		PreGameItem[] items = Object.FindObjectsOfType<PreGameItem>();
		var cnv = OriginalConversion;
		foreach(var it in items)
		{
			if(it == this)
				continue;
			if(it.OriginalConversion.IsMutuallyExclusiveWith(ref cnv) && it.ToggledOn)
			{
				it.DoToggle();
			}
				
		}

		DoToggle();
    }

    void DoToggle()
    {
        ToggledOn = !ToggledOn;

        checkSprite.gameObject.SetActive(ToggledOn);
        frame.spriteName = ToggledOn ? "slide_item_slot_active" : "slide_item_slot";
		if(!IsSkin)
		{
			icon.refSprite.color = ToggledOn ? Color.white : new Color(1, 1, 1, 0.8f);
		}	

		// Unlocked permanent items change nothing in this branch, neither counter nor triggers.
		if (IsFreeToUse)
        {
            if (IsPermanentItem == false)
            {
                if (ToggledOn == true)
                {
					// Stock is reserved locally: turning on takes one from amount and adds its
					// triggers, and turning off returns both, so 3 owned shows (2) while selected.
					AddTriggersAmount();
                    amount--;
                    
                }
                else
                {
					RemoveTriggersAmount();
                    amount++;
                }

                amountLabel.text = Mathf.Min(amount, 99).ToString("n0");

                string str = "[0BA8FF](" + Mathf.Min(amount, 99) + ")";
                priceWidget.Setup(ConversionKey.None, str);
            }
        }
        else
        {
			// Paid slots reserve the price instead: the widget shows a temporary deduction and
			// AccountPortal records the same bias, and turning off reverses both with +price.
			if (ToggledOn == true)
            {
				InputCurrencyWidget.AddTemporaryValue(-price);
				AccountPortal.AddCurrencyBias(InputCurrencyWidget.Currency, -price);
			 
				AddTriggersAmount();
            }
            else
            {
				InputCurrencyWidget.AddTemporaryValue(price);
				AccountPortal.AddCurrencyBias(InputCurrencyWidget.Currency, price);

				RemoveTriggersAmount();
            }
        }

		// Runs for every flip, including exclusive slots switched off from another slot's
		// TryToggle.
		itemTable.OnItemCheck(this, ToggledOn);
    }

	/// <summary>
	/// Only AntiMiss and AutoPerfect slots feed dialog totals, and only when the matching label
	/// exists. RemoveTriggersAmount mirrors this so a sum returns to its start after on then off.
	/// </summary>
	private void AddTriggersAmount()
	{
		if (itemType == ConversionKey.AntiMiss && parentDialog.AntiMissSumLabel != null)
		{
			parentDialog.AntiMissSum += (int)OriginalConversion.Output.triggers;
			parentDialog.AntiMissSumLabel.text = parentDialog.AntiMissSum.ToString();
		}
		else if (itemType == ConversionKey.AutoPerfect && parentDialog.AutoPerfectSumLabel != null)
		{
			parentDialog.AutoPerfectSum += (int)OriginalConversion.Output.triggers;
			parentDialog.AutoPerfectSumLabel.text = parentDialog.AutoPerfectSum.ToString();
		}
	}

	private void RemoveTriggersAmount()
	{
		if (itemType == ConversionKey.AntiMiss && parentDialog.AntiMissSumLabel != null)
		{
			parentDialog.AntiMissSum -= (int)OriginalConversion.Output.triggers;
			parentDialog.AntiMissSumLabel.text = parentDialog.AntiMissSum.ToString();
		}
		else if (itemType == ConversionKey.AutoPerfect && parentDialog.AutoPerfectSumLabel != null)
		{
			parentDialog.AutoPerfectSum -= (int)OriginalConversion.Output.triggers;
			parentDialog.AutoPerfectSumLabel.text = parentDialog.AutoPerfectSum.ToString();
		}
	}
}

/// <summary>
/// Selection snapshot for game start. Skin entries use IsSkin and SkinProductId, item entries use
/// the conversion fields, and the read-only properties are views over itemConversion.
/// </summary>
public struct PreGameItemMeta
{
    public bool IsSkin;
    public string SkinProductId;
	public ConversionAttribute itemConversion;
	public ConversionKey itemType { get { return itemConversion.conversionKey; } }
	public int? triggers { get { return itemConversion.triggers; } }
	public Conversion buyConversion;
	public DerpBool autoUseOnGameStart;

	public string FullName { get { return itemConversion.AttributeString; } }
	public int CurrentAmount { get { return itemConversion.CurrentAmount; } }
}
