using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One purchasable tile in the shop dialog, driven by internal fields for the dialog, shop type,
/// conversion, IAP data and skin product id. UpdateUI picks one of three modes in order: a store
/// IAP product, a theme skin, or an in-game conversion priced in another currency. It fills the
/// labels, price widget and badges, and for conversions it records whether the player can afford
/// the item. Call routes a click to the theme info dialog, a not-enough-currency popup, an
/// immediate confirm for IAP and VIP, or a quantity confirmation dialog. One static popup instance
/// is shared by all tiles, and theme favourites live in player prefs under "Skin_Fav_" keys.
/// </summary>
public class ShopItemNewUI : MonoBehaviour 
{
    public Text valueLabel;
    public CurrencySpriteNewUI currencySprite;
	public PriceWidgetNewUI priceWidget;
	public Text promoPercentBonusLabel;
    public Button buyButtonSprite;
	public GameObject recommendRoot;
    public GameObject infoButton;
    public GameObject amountObject;
    public CurrencyAmountNewUI amount;
    public ProductIconNewUI productIcon;
    public GameObject themeUsedButton;
    public GameObject themeSetButton;

    public ShopThemeDetailNewUI themeDetail;
    public GameObject ownedIcon;
    public GameObject vipIcon;
    public GameObject abilityIcon;

    internal ShopDialogNewUI dialog;
    internal EasyShopType shopType;
    internal Conversion conversion;
    /// <summary>
    /// Set only at the end of the conversion path of UpdateUI. The IAP and skin paths return
    /// earlier and leave it false, and Call reads it to choose the not-enough popup.
    /// </summary>
    private bool notEnoughBalance;

    /// <summary>
    /// Checked before skinProductId, so IAP mode wins when both are set.
    /// </summary>
    internal bool useiap;
    internal int iapIndex;
    internal IAPProductInfo iap;

	internal string skinProductId;

    /// <summary>
    /// Receives this tile and a quantity. Direct confirms pass the default of 1, and the purchase
    /// dialog passes the chosen repeat count.
    /// </summary>
    internal System.Action<ShopItemNewUI, int> confirmCallback;

	public Text easyShopRecommended;
	public ItemPurchaseDialogNewUI purchaseItemDialog;
	private Vector3 originalValueLabelScale;

	/// <summary>
	/// Static, so opening a popup from any tile closes the popup opened by any other tile.
	/// </summary>
	private static ItemPurchaseDialogNewUI _purchaseDialogInstance;

	void Start()
	{
		recommendRoot.SetActive(false);
		originalValueLabelScale = valueLabel.transform.localScale;
		UpdateUI();
	}

	void SetBonusText(string bonusText)
	{
		if (!string.IsNullOrEmpty(bonusText))
		{
			// "%2B" is the URL encoding of '+', so "%2B20%" is shown as "+20%".
			bonusText = bonusText.Replace("%2B", "+");
			promoPercentBonusLabel.text = bonusText;
		}
		else
		{
			// An empty text only hides the label. Later branches in UpdateUI reactivate it when
			// they reuse it.
			promoPercentBonusLabel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// This and SetIsBestPrice only switch the badge on, never off. When both flags are true, the
	/// best-price text wins because it is set last.
	/// </summary>
	void SetIsHot(bool isHot)
	{
		if (isHot)
		{
			easyShopRecommended.text = Locale.Strings.EasyShopDialog_BestSeller;
			recommendRoot.SetActive(true);
		}
	}

	void SetIsBestPrice(bool isBestPrice)
	{
		if (isBestPrice)
		{
			easyShopRecommended.text = Locale.Strings.EasyShopDialog_BestPrice;
			recommendRoot.SetActive(true);
		}
	}

    //upgrades
    public bool IsUpgraded 
	{
		get
		{
			// In Upgrades mode a negative current output amount marks an upgrade that is already
			// bought.
			return shopType == EasyShopType.Upgrades && conversion.OutputCurrentAmount < 0;
		}
	}

    public void UpdateUI()
    {
        productIcon.gameObject.SetActive(false);
        if (useiap)
        {
            amountObject.SetActive(false);
            infoButton.SetActive(false);
            if (iap.isThapPoint)
            {
                currencySprite.Set(ConversionKey.ThapPoint, null, iapIndex, null);
            }
            else if (iap.isVIP)
            {
                currencySprite.Set(ConversionKey.VIP, null, iapIndex, null);
            }

            if (iap.isThapPoint)
            {
                string tpStr = IAPTable.Instance.GetThappointTotal(iap.productId);
                int tpVal;
                // Numeric totals get group separators, so "12000" becomes "12,000" in an English
                // culture. Non-numeric text is kept unchanged.
                if (int.TryParse(tpStr, out tpVal))
                {
                    tpStr = tpVal.ToString("n0");
                }
                valueLabel.text = tpStr + " " + Locale.Strings.TPs;
            }
            else if (iap.isVIP)
            {
                valueLabel.text = IAPTable.Instance.GetVIPTime(iap.productId) + " " + Locale.Strings.vip_days;
            }

            string priceStrPrefix = iap.currencyCode;
            // "US" and "USD" become "$" with no space. Any other code is followed by a space, so
            // "EUR" becomes "EUR ".
            if (priceStrPrefix == "US" || priceStrPrefix == "USD")
            {
                priceStrPrefix = "$";
            }
            else
            {
                priceStrPrefix += " ";
            }

            float priceFloat = 0;
            string tempPriceStr = string.Empty;
            // Parseable prices are shown with two decimals, so "4.99" becomes "$4.99". Unparseable
            // text is appended as is.
            if (float.TryParse(iap.priceStr, out priceFloat))
            {
                tempPriceStr = priceStrPrefix + priceFloat.ToString("N2");
            }
            else
            {
                tempPriceStr = priceStrPrefix + iap.priceStr;
            }
            priceWidget.Setup(ConversionKey.None, tempPriceStr);
            priceWidget.transform.localScale *= 0.95f;

            SetBonusText(IAPTable.Instance.GetPromoPercentBonusText(iap.productId));            
            SetIsHot(IAPTable.Instance.IsHot(iap.productId));
            SetIsBestPrice(IAPTable.Instance.IsBestPrice(iap.productId));            
            return;
        }

        // The checks run in this order: free, owned, TC-purchasable, TP-purchasable, invalid. The
        // first match wins, so a free skin shows "Free" even if it is owned.
        if (!string.IsNullOrEmpty(skinProductId))
        {
            var productEntry = ProductsTable.Instance.GetProduct(skinProductId);
            valueLabel.text = productEntry.GetAttribute("DisplayName");

            productIcon.gameObject.SetActive(true);
            productIcon.Set(skinProductId);

            if (ProductsTable.Instance.IsFreeSkin(skinProductId))
            {
                buyButtonSprite.interactable = false;
                priceWidget.Setup(ConversionKey.None, "Free");

            }
            else if (InventoryTable.Instance.HasProduct(skinProductId))
            {
                buyButtonSprite.interactable = false;
                priceWidget.Setup(ConversionKey.None, "Owned");
            }
            else if (ProductsTable.Instance.IsTCPurchasableSkin(skinProductId))
            {
                priceWidget.Setup(ConversionKey.ThapCoin, Theme.Get(skinProductId).DiscountedPrice.Value);
            }
            else if (ProductsTable.Instance.IsTPPurchasableSkin(skinProductId))
            {
                priceWidget.Setup(ConversionKey.ThapPoint, Theme.Get(skinProductId).DiscountedPrice.Value);
            }
            else
            {
                buyButtonSprite.interactable = false;
                priceWidget.Setup(ConversionKey.None, "Invalid");
            }

            amountObject.SetActive(false);
            infoButton.SetActive(false);
            currencySprite.gameObject.SetActive(false);

            SetBonusText(null);
            SetIsHot(false);
            return;
        }

        amountObject.SetActive(false);        
        infoButton.SetActive(false);
        
        // Casts each nullable trigger to int and keeps null when the trigger has no value.
        int? triggers = conversion.Output.triggers.HasValue ? (int)conversion.Output.triggers.Value : (int?)null;
        int? triggers2 = conversion.Output.triggers2.HasValue ? (int)conversion.Output.triggers2.Value : (int?)null;
        currencySprite.Set(conversion.Output.conversionKey, triggers, conversion.Index, triggers2);
        SetBonusText(ConversionsTable.Instance.GetPromoPercentBonusText(ref conversion));

        if (shopType == EasyShopType.Upgrades)
        {
            amountObject.SetActive(false);
            valueLabel.text = string.Empty;
            promoPercentBonusLabel.gameObject.SetActive(true);
            // Upgrades reuse the bonus label to show the permanent text, overriding any promo text
            // set just above.
            promoPercentBonusLabel.text = Locale.Strings.EasyShopDialog_Permanent;
        }
        else if (shopType == EasyShopType.Items)
        {
            if (conversion.OutputCurrentAmount < 0)
            {
                // Hide completed upgrades
                gameObject.SetActive(false);
            }
            else
            {
                amountObject.SetActive(true);
                amount.Set(conversion.Output);

                if (amount.CurrentValue == 0)
                {
                    amountObject.SetActive(false);
                }

                valueLabel.text = CurrencyHelper.GetDisplayName(conversion.Output, false, false);
                if (CurrencyHelper.IsThapsterModeOnly(conversion.Output.conversionKey))                    
                {
                    promoPercentBonusLabel.gameObject.SetActive(true);
                    promoPercentBonusLabel.text = Locale.Strings.EasyShopDialog_ThapsterMode;
                }
            }
        }
        else if (shopType == EasyShopType.ThapPoint_VIP)
        {
            infoButton.SetActive(false);
            valueLabel.text = VIPHelper.ToVIPTimeString(conversion.OutputValue);
        }
        else if (shopType == EasyShopType.ThapPoint_ThapCoin)
        {
            infoButton.SetActive(false);
            // Counts above 1 are shown, so 1500 reads "1,500 TCs". A value of 1 or less hides the
            // label.
            if (conversion.OutputValue > 1)
            {
                valueLabel.text = conversion.OutputValue.ToString("n0") + " " + Locale.Strings.TCs;
            }
            else
            {
                valueLabel.gameObject.SetActive(false);
            }
        }
        else
        {
            infoButton.SetActive(false);
            if (conversion.OutputValue > 1)
            {
                valueLabel.text = conversion.OutputValue.ToString("n0") + " " + CurrencyHelper.GetDisplayName(conversion.Output, false, true);
            }
            else
            {
                valueLabel.gameObject.SetActive(false);
            }
        }

        // Egg, Stardust and GuardianGacha scale the label to 80% on x and y. Egg and GuardianGacha
        // can reactivate a label hidden above to show the egg or gacha name.
        if (shopType == EasyShopType.Egg)
		{			
			var vec = valueLabel.transform.localScale;
			vec.x *= 0.8f;
			vec.y *= 0.8f;
			valueLabel.transform.localScale = vec;

            amountObject.SetActive(true);
            amount.Set(conversion.Output);
			if (amount.CurrentValue == 0)
            {
                amountObject.SetActive(false);
            }

            if (conversion.Output.triggers.HasValue)
            {
                GuardianEgg egg = GuardianEgg.Get((int)conversion.Output.triggers.Value);
                if (egg.conversionAttribute.IsValid)
                {
                    valueLabel.gameObject.SetActive(true);
                    valueLabel.text = egg.Name;
                }
            }
		}
		else if (shopType == EasyShopType.Stardust)
		{			
			var vec = valueLabel.transform.localScale;
			vec.x *= 0.8f;
			vec.y *= 0.8f;
			valueLabel.transform.localScale = vec;
		}
		else if (shopType == EasyShopType.GuardianGacha)
		{			
			var vec = valueLabel.transform.localScale;
			vec.x *= 0.8f;
			vec.y *= 0.8f;
			valueLabel.transform.localScale = vec;

            amountObject.SetActive(true);
            amount.Set(conversion.Output);
            if (amount.CurrentValue == 0)
            {
                amountObject.SetActive(false);
            }

            GuardianGacha gacha = GuardianGacha.Get(conversion.Output);
            if (gacha.IsValid)
            {
                valueLabel.gameObject.SetActive(true);
                valueLabel.text = gacha.DisplayName;				
            }
		}

		// Finished upgrades keep the tile but disable buying and replace the price with the
		// upgraded text.
		if (IsUpgraded)
		{
			buyButtonSprite.interactable = false;
			priceWidget.Setup(ConversionKey.None, Locale.Strings.EasyShopDialog_Upgraded);
		}
		else	
		{
			priceWidget.Setup(conversion.Input, conversion.InputValue);
		}
		
		SetIsHot(ConversionsTable.Instance.IsHot(ref conversion));

        SetIsBestPrice(ConversionsTable.Instance.IsBestPrice(ref conversion));

        // For example, a price of 300 against a balance of 250 sets this to true.
        notEnoughBalance = conversion.Input.CurrentAmount < conversion.InputValue;
    }

    /// <summary>
    /// Only Items, Egg and GuardianGacha open an info box. Other types only play the click sound.
    /// </summary>
    public void InfoClick()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        if (shopType == EasyShopType.Items)
        {
            MsgBox.OK(CurrencyHelper.GetDisplayName(conversion.Output, false, false), CurrencyHelper.GetDescription(conversion.Output), null, true, CurrencyHelper.GetSpriteName(conversion.Output, conversion.Index, false), null, TextAlignment.Center, ThapsterAtlasId.Menu);
        }
        else if (shopType == EasyShopType.Egg)
        {
            if (conversion.Output.triggers.HasValue)
            {
                GuardianEgg egg = GuardianEgg.Get((int)conversion.Output.triggers.Value);
                if (egg.conversionAttribute.IsValid)
                {
                    MsgBox.OK(egg.Name, egg.Description, null, true, egg.SpriteName, null, TextAlignment.Center, ThapsterAtlasId.Guardian);
                }
            }
        }
		else if (shopType == EasyShopType.GuardianGacha)
		{			
			GuardianGacha gacha = GuardianGacha.Get(conversion.Output);
			if (gacha.IsValid)
			{
				MsgBox.OK(gacha.DisplayName, gacha.Description, null, true, gacha.SpriteName, null, TextAlignment.Center, ThapsterAtlasId.Guardian);
			}
		}
    }

    /// <summary>
    /// After a theme is bought from the info dialog, the shop refreshes and the tile shows the set
    /// button as not favourite.
    /// </summary>
    private void OnPurchasedCallback()
    {
        dialog.OnThemeBought();
		CheckFavourite(false);
    }

    public void Call()
    {
        // Clicks are ignored while the dialog reports it is processing.
        if (dialog != null && dialog.Processing)
        {
            return;
        }

        if (!string.IsNullOrEmpty(skinProductId))
        {
			ThemeInfoDialogNewUI.Show(skinProductId, OnSetFavourite, OnRemoveFavourite, OnPurchasedCallback);
            return;
        }

        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);

        if (notEnoughBalance)
        {
            string name1 = CurrencyHelper.GetDisplayName(conversion.Input, false, false);
            string message = Locale.Strings.notEnoughName;
            message = message.Replace("XXXXX", name1);
            string title = Locale.Strings.notEnoughName_buy;
            title = title.Replace("XXXXX", name1);

			// TP and TC replace the generic texts built above with their own specific texts.
			if (conversion.Input.conversionKey == ConversionKey.ThapPoint)
			{
				message = Locale.Strings.EasyShopDialog_NotEnoughTP;
				title = Locale.Strings.EasyShopDialog_NotEnoughTP_BuyButton;
			}
			else if (conversion.Input.conversionKey == ConversionKey.ThapCoin)
			{
				message = Locale.Strings.EasyShopDialog_NotEnoughTC;
				title = Locale.Strings.EasyShopDialog_NotEnoughTC_BuyButton;
			}

            // On confirm, the current dialog's onClosed is handed to a new shop dialog for the
            // missing currency and cleared on the old one, and then the popup closes.
            EasyShopType shop = EasyShopHelper.GetAssumedShopType(conversion.Input.conversionKey);
            PopupNotEnoughDialog(name1, message,
                () => {
                    var callback = dialog.onClosed;
                    dialog.onClosed = null;
                    ShopDialogNewUI.Show(shop, callback, null);
					PurchaseDialogInstance.AnimateClose();
                },
                null
            );
        }
        else
        {
             dialog.PlayConfirmSFX();

            // IAP and VIP confirm at once with quantity 1, and analytics use the store product id.
            if (shopType == EasyShopType.IAP)
            {
                dialog.SendAnalytic(shopType, "ItemClick", iap.productId);
                ConfirmCallback();
            }
            else if (shopType == EasyShopType.VIP)
            {
                dialog.SendAnalytic(shopType, "ItemClick", iap.productId);
                ConfirmCallback();
            }            
            else
            {
                dialog.SendAnalytic(shopType, "ItemClick", conversion.TableHashKey);
                string itemSpriteName = currencySprite.refSprite.sprite == null ? null : currencySprite.refSprite.sprite.name;

                // Only Items and Upgrades let the player pick a quantity, which is passed on as
                // the repeat count.
                var repeatable = shopType == EasyShopType.Items || shopType == EasyShopType.Upgrades;
                PopupItemPurchaseDialog(itemSpriteName, valueLabel.text, conversion.InputValue, conversion.Input.CurrentAmount, conversion.Input.conversionKey,
                    confirmCallback: (repeat) =>
                    {
                        dialog.SendAnalytic(shopType, "ItemConfirm", conversion.TableHashKey);
                        ConfirmCallback(repeat);
                        PurchaseDialogInstance.AnimateClose();
                    },
                    cancelCallback: () =>
                    {
                        dialog.SendAnalytic(shopType, "ItemCancel", conversion.TableHashKey);
                    },
                    isRepeatable: repeatable);
            }
        }
    }

	public static ItemPurchaseDialogNewUI PurchaseDialogInstance
	{
		get
		{
			return _purchaseDialogInstance;
		}
	}

	void PopupItemPurchaseDialog(string spriteName, string itemName, int price, int userAmount, ConversionKey currencyType, System.Action<int> confirmCallback, System.Action cancelCallback, bool isRepeatable)
    {
		// Closes any open popup from any tile before creating a fresh copy from the prefab.
		if (_purchaseDialogInstance != null)
		{
			_purchaseDialogInstance.Close();
			_purchaseDialogInstance = null;
		}

		_purchaseDialogInstance = GameObject.Instantiate<ItemPurchaseDialogNewUI>(purchaseItemDialog);
		_purchaseDialogInstance.SetupConfirmData(spriteName, itemName, price, userAmount, currencyType, confirmCallback, cancelCallback, isRepeatable);
    }

    void PopupNotEnoughDialog(string title, string description, System.Action confirmCallback, System.Action cancelCallback)
    {
		if (_purchaseDialogInstance != null)
		{
			_purchaseDialogInstance.Close();
			_purchaseDialogInstance = null;
		}
		
		_purchaseDialogInstance = GameObject.Instantiate<ItemPurchaseDialogNewUI>(purchaseItemDialog);
		_purchaseDialogInstance.SetupNotEnoughData(title, description, confirmCallback, cancelCallback);
    }

    void ConfirmCallback(int amount = 1)
    {
        if (confirmCallback != null)
        {
            confirmCallback(this, amount);
        }
    }

    #region Theme favourite
    /// <summary>
    /// Hides the buy button and shows either the in-use button or the set button.
    /// </summary>
    public void CheckFavourite(bool isFavourite)
    {
        buyButtonSprite.gameObject.SetActive(false);
        themeUsedButton.SetActive(isFavourite);
        themeSetButton.SetActive(!isFavourite);
    }

    public void OnSetFavourite()
    {
        SetFavorite(true);
    }

    public void OnRemoveFavourite()
    {
        SetFavorite(false);
    }

    void SetFavorite(bool isAdd)
    {
        if (isAdd)
        {
            // A free skin reserved for VIP can only be favourited while VIP is active. Otherwise
            // the VIP info dialog opens and nothing changes.
            if (ProductsTable.Instance.IsFreeSkinForVIPOnly(skinProductId) && !VIPManagerInstance.Instance.IsActive())
            {
				VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.ExclusiveContents, "ThemeShop");
                return;
            }

            // Counts every stored favourite key against the limit. With a limit of 5 and 5 keys
            // stored, the request is refused with a message.
            if (PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_").Length < GameVarsTable.Instance.GetValueInt("MaxFavoritedTheme"))
            {
                PlayerPrefSettings.WrapSetBool("Skin_Fav_" + skinProductId, true);
                UserTheme.LastSelectedTheme = skinProductId;
            }
            else
            {
                string message = Locale.Strings.favoriteThemeMax;
                message = message.Replace("XXXXX", GameVarsTable.Instance.GetValueInt("MaxFavoritedTheme").ToString());
                MsgBox.OK(Locale.Strings.themeShopHeader, message, null, false);
                return;
            }
        }
        else
        {
            var prefs = PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_" + skinProductId);
            if (prefs != null && prefs.Length > 0 && !string.IsNullOrEmpty(prefs[0]))
            {
                PlayerPrefSettings.DeleteKey("Skin_Fav_" + skinProductId);
            }
        }

        // Reached only on success. It syncs the buttons and asks the dialog to refresh its theme
        // UI.
        themeUsedButton.SetActive(isAdd);
        themeSetButton.SetActive(!isAdd);
        dialog.UpdateThemeUI();
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
    }
    #endregion
}
