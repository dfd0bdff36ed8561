/*
 * Fills one shop row in one of three modes. With useiap, UpdateUI shows IAP amounts, a formatted
 * real-money price and promo flags. With a skin product id, it shows the skin with a free, owned,
 * coin, point or invalid price. Otherwise it shows a conversion, laid out by shopType, and caches
 * whether the player can afford it. Call relies on that layout. It either offers to open another
 * shop tab when funds run short or reports the purchase through confirmCallback, asking for
 * confirmation first on conversion tabs.
 */
using System;
using UnityEngine;

public class EasyShopItem : MonoBehaviour 
{
	public UILabel valueLabel;
	public UISprite sprite;
	public CurrencySprite currencySprite;
	public PriceWidget priceWidget;
	public UILabel promoPercentBonusLabel;
	public UISprite buyButtonSprite;
	public BoxCollider buyButtonCollider;
	public GameObject recommendRoot;
	public GameObject infoButton;
	public CurrencyAmount amount;
	public ProductIcon productIcon;

	[NonSerialized]
	internal EasyShopDialog dialog;
	[NonSerialized]
	internal EasyShopType shopType;
	
	// variables for conversion
	[NonSerialized]
	internal Conversion conversion;
	/// <summary>
	/// Set only at the end of the conversion branch of UpdateUI, so it stays false for IAP and skin
	/// rows. It reflects the balance from the last UpdateUI call, not the balance at click time.
	/// </summary>
	bool notEnoughBalance;

	// variables for iap
	[NonSerialized]
	internal bool useiap;		// if true, the iapIndex and iap will be used
	[NonSerialized]
	internal int iapIndex;	// index to the iapItems array in the dialog. Provided for icon lookup
	[NonSerialized]
	internal IAPProductInfo iap; // itemString as in IAPTable

	[NonSerialized]
	internal string skinProductId;

	[NonSerialized]
	internal Action<EasyShopItem, int> confirmCallback;

	public UILabel easyShopRecommended;

	/// <summary>
	/// Taken in Start before the first UpdateUI. The Items layout scales from it, so repeated
	/// UpdateUI calls keep that label at 0.8 of its original size.
	/// </summary>
	Vector3 originalValueLabelScale;

	// Use this for initialization
	void Start () 
	{
		// Hidden first because SetIsHot and SetIsBestPrice only ever switch it on. When both flags
		// hold, the best-price text wins because it is set second.
		recommendRoot.SetActive(false);

		originalValueLabelScale = valueLabel.transform.localScale;
		
		UpdateUI();
	}
	
	void SetBonusText(string bonusText)
	{
		if (string.IsNullOrEmpty(bonusText))
		{
			promoPercentBonusLabel.gameObject.SetActive(false);
		}
		else
		{
			// "%2B" is the URL encoding of "+", so for example "%2B20%" becomes "+20%". An empty
			// or null text hides the label.
			bonusText = bonusText.Replace("%2B", "+");
			promoPercentBonusLabel.text = bonusText;
		}
	}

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

	public bool IsUpgraded
	{
		// A negative current output amount on an Upgrades row marks it as already bought.
		get { return shopType == EasyShopType.Upgrades && conversion.OutputCurrentAmount < 0; }
	}

	public void UpdateUI()
	{
		// Hidden by default; only the skin branch shows the product icon.
		productIcon.gameObject.SetActive(false);

		if (useiap) 
		{
			amount.gameObject.SetActive(false);
			infoButton.SetActive(false);

			// The currency sprite is set only for point or VIP products and is left unchanged
			// otherwise.
			if (iap.isThapPoint)
			{
				currencySprite.Set(ConversionKey.ThapPoint, null, iapIndex);
			}
			else if (iap.isVIP)
			{
				currencySprite.Set(ConversionKey.VIP, null, iapIndex);
			}

			if (iap.isThapPoint) 
			{
				string cnt = IAPTable.Instance.GetThappointTotal(iap.productId);
				int x;
				if(int.TryParse(cnt, out x))
				{
					// "n0" adds group separators by the current culture, so "12000" becomes
					// "12,000" in English. A non-numeric total is shown as-is.
					cnt = x.ToString("n0");
				}
				valueLabel.text = cnt + " " + Locale.Strings.TPs;
			}
			else if (iap.isVIP) 
			{
				valueLabel.text = IAPTable.Instance.GetVIPTime(iap.productId) + " " + Locale.Strings.vip_days;
			}

			// Google TOS, replace "US" with "$" in the currency string.
			string currencyCode = iap.currencyCode;
			if (currencyCode == "US" || currencyCode == "USD")
				currencyCode = "$";
			else // Add space for ISO code.
				currencyCode += " ";

			// Localize real-currency amounts
  			float decPriceStr = 0f;
			string priceStr = string.Empty;
			// Example: "4.99" in USD becomes "$4.99", and in EUR it becomes "EUR 4.99". An
			// unparsable price keeps its raw text after the code.
			if (float.TryParse(iap.priceStr, out decPriceStr))
				priceStr = currencyCode + decPriceStr.ToString ("N2");
			else
				priceStr = currencyCode + iap.priceStr;

			priceWidget.Setup(ConversionKey.None, priceStr);
			priceWidget.transform.localScale *= 0.95f;
			SetBonusText(IAPTable.Instance.GetPromoPercentBonusText(iap.productId));
			SetIsHot(IAPTable.Instance.IsHot(iap.productId));
			SetIsBestPrice(IAPTable.Instance.IsBestPrice(iap.productId));
		}
		else if (!string.IsNullOrEmpty(this.skinProductId)) // is skin
		{
			// Prices are tested in a fixed order: free, owned, coin, point, else invalid. The
			// first match wins, so a free skin shows "Free" even if it is owned.
			DdbItem item = ProductsTable.Instance.GetProduct(this.skinProductId);
			valueLabel.text = item.GetAttribute("DisplayName");
			this.productIcon.gameObject.SetActive(true);
			this.productIcon.Set(this.skinProductId);

			if (ProductsTable.Instance.IsFreeSkin(this.skinProductId))
			{
				buyButtonSprite.gameObject.SetActive(false);
				buyButtonCollider.enabled = false;
				priceWidget.Setup(ConversionKey.None, "Free");
			}
			else if (InventoryTable.Instance.HasProduct(this.skinProductId))
			{
				buyButtonSprite.gameObject.SetActive(false);
				buyButtonCollider.enabled = false;
				priceWidget.Setup(ConversionKey.None, "Owned");
			}
			else if (ProductsTable.Instance.IsTCPurchasableSkin(this.skinProductId))
			{
				priceWidget.Setup(ConversionKey.ThapCoin, ProductsTable.Instance.GetSkinPurchaseTCPrice(this.skinProductId));
			}
			else if (ProductsTable.Instance.IsTPPurchasableSkin(this.skinProductId))
			{
				priceWidget.Setup(ConversionKey.ThapPoint, ProductsTable.Instance.GetSkinPurchaseTPPrice(this.skinProductId));
			}
			else
			{
				buyButtonSprite.gameObject.SetActive(false);
				buyButtonCollider.enabled = false;
				priceWidget.Setup(ConversionKey.None, "Invalid");
			}

			// Skin rows never show amount, info, currency sprite, bonus text or the hot flag.
			amount.gameObject.SetActive(false);
			infoButton.SetActive(false);
			currencySprite.gameObject.SetActive(false);
			SetBonusText(null);
			SetIsHot(false);
		}
		else 
		{
			amount.gameObject.SetActive(false);
			infoButton.SetActive(false);
			// Shared setup for every conversion row before the shopType-specific layout below.
			this.currencySprite.Set(conversion.Output.conversionKey, (int?)conversion.Output.triggers, conversion.Index, (int?)conversion.Output.triggers2);

			SetBonusText(ConversionsTable.Instance.GetPromoPercentBonusText(ref conversion));

			if (shopType == EasyShopType.Upgrades)
			{
				amount.gameObject.SetActive (false);
				infoButton.SetActive (true);

				valueLabel.text = string.Empty;
				promoPercentBonusLabel.gameObject.SetActive (true);
				promoPercentBonusLabel.text = Locale.Strings.EasyShopDialog_Permanent;

				Vector3 localPos = currencySprite.transform.localPosition;
				Vector3 localScale = currencySprite.transform.localScale;
				// Absolute position and scale values, so repeated UpdateUI calls give the same
				// layout.
				localPos.y = 25;
				localScale.x = 0.6f;
				localScale.y = 0.6f;
				currencySprite.transform.localPosition = localPos;
				currencySprite.transform.localScale = localScale; 
			}
			else if (shopType == EasyShopType.Items)
			{
				if (conversion.OutputCurrentAmount < 0)
				{
					// A negative current amount hides the whole row on the Items tab.
					gameObject.SetActive(false);
				}
				else 
				{
					amount.gameObject.SetActive(true);
					amount.Set(conversion.Output);

					// A zero count hides the owned-amount widget but keeps the row.
					if (amount.CurrentValue == 0)
					{
						amount.gameObject.SetActive(false);
					}

					infoButton.SetActive(true);

					Vector3 localScale = currencySprite.transform.localScale;
					localScale.x = 0.5f;
					localScale.y = 0.5f;
					currencySprite.transform.localScale = localScale;

					Vector3 thisValueLabelScale = originalValueLabelScale;
					thisValueLabelScale.x *= 0.8f;
					thisValueLabelScale.y *= 0.8f;
					valueLabel.transform.localScale = thisValueLabelScale;

					valueLabel.text = conversion.Output.GetDisplayName ();

					if(conversion.Output.conversionKey.IsThapsterModeOnly())
					{
						promoPercentBonusLabel.gameObject.SetActive(true);
						promoPercentBonusLabel.text = Locale.Strings.EasyShopDialog_ThapsterMode;
					}
				}
			}
			else if (shopType == EasyShopType.ThapPoint_VIP) 
			{
				infoButton.SetActive (false);
				valueLabel.text = conversion.OutputValue.ToVIPTimeString();
			}
			else if (shopType == EasyShopType.ThapPoint_ThapCoin) 
			{
				infoButton.SetActive (false);
				// Example: 500 shows "500" with the coin label, while 1 hides the label
				// altogether.
				if (conversion.OutputValue > 1) {
					valueLabel.text = conversion.OutputValue.ToString("n0") + " " + Locale.Strings.TCs;
				} else {
					valueLabel.gameObject.SetActive (false);
				}
			}
			else 
			{
				infoButton.SetActive (false);
				if (conversion.OutputValue > 1) {
					valueLabel.text = conversion.OutputValue.ToString("n0") + " " + conversion.Output.GetDisplayName (false, true);
				} else {
					valueLabel.gameObject.SetActive (false);
				}
			}
			
			// Egg rows have already passed through the final else above. There the label got a
			// count or was hidden, and it is replaced by the egg name only when the egg is valid.
			if(shopType ==  EasyShopType.Egg)
			{
				currencySprite.refSprite.ThapsterAtlasId = ThapsterAtlasId.Guardian;
				Vector3 valueLabelScale = valueLabel.transform.localScale;
				valueLabelScale.x *= 0.8f;
				valueLabelScale.y *= 0.8f;
				valueLabel.transform.localScale = valueLabelScale;

				infoButton.SetActive(true);
				amount.gameObject.SetActive(true);
				amount.Set(conversion.Output);

				if(amount.CurrentValue == 0)
				{
					amount.gameObject.SetActive(false);
				}

				if (conversion.Output.triggers.HasValue)
				{
					GuardianEgg egg = GuardianEgg.Get(conversion.Output.triggers.Value);
					if(egg.conversionAttribute.IsValid)
					{
						valueLabel.gameObject.SetActive(true);
						valueLabel.text = egg.Name;
					}
				}
			}

			// Only the atlas and label size change for Stardust; its text comes from the final
			// else above.
			if(shopType == EasyShopType.Stardust)
			{
				currencySprite.refSprite.ThapsterAtlasId = ThapsterAtlasId.Guardian;
				Vector3 valueLabelScale = valueLabel.transform.localScale;
				valueLabelScale.x *= 0.8f;
				valueLabelScale.y *= 0.8f;
				valueLabel.transform.localScale = valueLabelScale;
			}

			if(shopType ==  EasyShopType.GuardianGacha)
			{
				currencySprite.refSprite.ThapsterAtlasId = ThapsterAtlasId.Guardian;
				Vector3 valueLabelScale = valueLabel.transform.localScale;
				valueLabelScale.x *= 0.8f;
				valueLabelScale.y *= 0.8f;
				valueLabel.transform.localScale = valueLabelScale;

				infoButton.SetActive(true);
				amount.gameObject.SetActive(true);
				amount.Set(conversion.Output);
				
				if(amount.CurrentValue == 0)
				{
					amount.gameObject.SetActive(false);
				}
				
				GuardianGacha gacha = GuardianGacha.Get(conversion.Output);
				if(gacha.IsValid)
				{
					valueLabel.gameObject.SetActive(true);
					valueLabel.text = gacha.DisplayName;
				}
			}

			// Evaluated after the layout so an upgraded row loses its buy button whatever the
			// branch set. The bracketed hex is a label color tag.
			if (IsUpgraded)
			{
				buyButtonSprite.gameObject.SetActive(false);
				buyButtonCollider.enabled = false;

				priceWidget.Setup(ConversionKey.None, "[87F717]" + Locale.Strings.EasyShopDialog_Upgraded);
			}
			else
			{
				// Price in the conversion's input currency.
				priceWidget.Setup(conversion.Input, conversion.InputValue);
			}

			SetIsHot(ConversionsTable.Instance.IsHot(ref conversion));
			SetIsBestPrice(ConversionsTable.Instance.IsBestPrice(ref conversion));

			// cache
			notEnoughBalance = conversion.Input.CurrentAmount < conversion.InputValue;
		}
	}

	/// <summary>
	/// Only Items, Egg and valid GuardianGacha rows open a description box; other types do nothing.
	/// </summary>
	void InfoClick()
	{
		if (shopType == EasyShopType.Items)
		{
			MsgBox.OK(conversion.Output.GetDisplayName(), conversion.Output.GetDescription(), null, true, conversion.Output.GetSpriteName(conversion.Index, alternative:true), null, TextAlignment.Center, ThapsterAtlasId.Menu);
		}
		else if (shopType == EasyShopType.Egg) 
		{
			if (conversion.Output.triggers.HasValue)
			{
				GuardianEgg egg = GuardianEgg.Get(conversion.Output.triggers.Value);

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

	void Call () 
	{
		// Clicks are ignored while the dialog reports Processing.
		if (dialog != null && dialog.Processing) {
			return;
		}

		if (!string.IsNullOrEmpty(this.skinProductId))
        {
            DdbItem item = ProductsTable.Instance.GetProduct(this.skinProductId);
            string skinDisplayName = item.GetAttribute("DisplayName");

            bool insufficient = false;
            string message = null;
            string buyMessage = null;
            EasyShopType shopTypeToDivert = EasyShopType.None;

            // Coin is tested before point, matching UpdateUI. A skin that is neither counts as
            // affordable and goes straight to confirmation.
            if (ProductsTable.Instance.IsTCPurchasableSkin(this.skinProductId))
            {
                int price = ProductsTable.Instance.GetSkinPurchaseTCPrice(this.skinProductId);
                if (CurrencyHelper.GetCurrentAmount(ConversionKey.ThapCoin) < price)
                {
                    insufficient = true;
                    message = Locale.Strings.EasyShopDialog_NotEnoughTC;
                    buyMessage = Locale.Strings.EasyShopDialog_NotEnoughTC_BuyButton;
                    shopTypeToDivert = EasyShopType.ThapPoint_ThapCoin;
                }
            }
            else if (ProductsTable.Instance.IsTPPurchasableSkin(this.skinProductId))
            {
                int price = ProductsTable.Instance.GetSkinPurchaseTPPrice(this.skinProductId);
                if (CurrencyHelper.GetCurrentAmount(ConversionKey.ThapPoint) < price)
                {
                    insufficient = true;
                    message = Locale.Strings.EasyShopDialog_NotEnoughTP;
                    buyMessage = Locale.Strings.EasyShopDialog_NotEnoughTP_BuyButton;
                    shopTypeToDivert = EasyShopType.IAP;
                }
            }

            if (insufficient)
            {
                MsgBox.TwoOptions(skinDisplayName, message, buyMessage, "[BDBDBD]" + Locale.Strings.cancel, delegate
                {
                    // The current dialog's onClosed is moved to the newly shown shop, and the old
                    // field is cleared so only the new dialog holds it.
                    Action onClosed = dialog.onClosed;
                    dialog.onClosed = null;
                    EasyShopDialog.Show(shopTypeToDivert, onClosed);
                }, null);
            }
            else
            {
                dialog.PlayConfirmSFX();
                dialog.SendAnalytic(EasyShopType.Skins, "ItemClick", this.skinProductId);
                ConfirmCallback();
            }
        }
        else
        {
            // PayWithConversion
            if (this.notEnoughBalance)
            {
                string currency = CurrencyHelper.GetDisplayName(conversion.Input);
                string message = Locale.Strings.notEnoughName;
                message = message.Replace ("XXXXX", currency);

                string buyMsg = Locale.Strings.notEnoughName_buy;
                buyMsg = buyMsg.Replace ("XXXXX", currency);

                // Points and coins replace the generic templated message with their own texts.
                if (conversion.Input.conversionKey == ConversionKey.ThapPoint) {
                    message = Locale.Strings.EasyShopDialog_NotEnoughTP;
                    buyMsg = Locale.Strings.EasyShopDialog_NotEnoughTP_BuyButton;
                } else if (conversion.Input.conversionKey == ConversionKey.ThapCoin) {
                    message = Locale.Strings.EasyShopDialog_NotEnoughTC;
                    buyMsg = Locale.Strings.EasyShopDialog_NotEnoughTC_BuyButton;
                }
		
                // The shop to open is chosen from the missing input currency.
                EasyShopType shop = EasyShopHelper.GetAssumedShopType (conversion.Input.conversionKey);
                MsgBox.TwoOptions (currency, message, buyMsg, "[BDBDBD]" + Locale.Strings.cancel, delegate {
                    Action onClosed = dialog.onClosed;
                    dialog.onClosed = null;
                    EasyShopDialog.Show (shop, onClosed);
                }, null);

            }
            else
            {
                dialog.PlayConfirmSFX();

                // this is call back for the EasyShopDialog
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
                    // Other conversion rows ask for confirmation. Confirm and cancel are each sent
                    // to analytics, and only confirm reports the purchase.
                    MsgBox.OKCancel(Locale.Strings.confirm, Locale.Strings.EasyShopDialog_ConfirmExchange, delegate
                                    {
                        dialog.SendAnalytic(shopType, "ItemConfirm", conversion.TableHashKey);
                        ConfirmCallback();
                    },
                    delegate {
                        dialog.SendAnalytic(shopType, "ItemCancel", conversion.TableHashKey);
                    }, true, currencySprite.refSprite.spriteName, null, TextAlignment.Left, currencySprite.refSprite.ThapsterAtlasId);
                }
            }
        }
	}

	/// <summary>
	/// Does nothing when no callback has been assigned.
	/// </summary>
	void ConfirmCallback()
	{
		if (confirmCallback != null)
		{
			confirmCallback(this, 1);
		}
	}
}
