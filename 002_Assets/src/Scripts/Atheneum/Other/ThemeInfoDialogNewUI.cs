/*
 * Show creates the dialog through GlobalManager, stores the theme id and the caller's three
 * callbacks, fills the icon, then calls UpdateUI. UpdateUI sets the name, the fragment progress,
 * the price and which buttons show. Buy asks ProductPurchase whether the theme can be bought. If
 * the player is short of currency, it offers that currency's shop; otherwise it asks for
 * confirmation and then buys. The purchase result and both favourite actions run UpdateUI again,
 * so the buttons follow the new ownership and favourite state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Detail popup of a theme in the uGUI shop: icon, name, price (less the fragment discount), buy and favourite.
public class ThemeInfoDialogNewUI : InfoDialogNewUI
{
	public ProductIconNewUI productIcon;
	public Text nameLabel;
	public Text fragmentLabel;
	public PriceWidgetNewUI priceWidget;
	public Button buyButton;
	public GameObject setFavouriteButton;
	public GameObject removeFavouriteButton;

	/// <summary>
	/// Set only by Show. UpdateUI and Buy look up the theme, ownership and price by this id.
	/// </summary>
	string skinId;
	Action onSetFavourite;
	Action onRemoveFavourite;
	Action onPurchased;

	public static ThemeInfoDialogNewUI Show(string skinId, Action onSetFavourite, Action onRemoveFavourite, Action onPurchased)
	{
		ThemeInfoDialogNewUI dialog = GlobalManager.instance.CreateThemeInfoDialogNewUI();
		dialog.skinId = skinId;
		dialog.onSetFavourite = onSetFavourite;
		dialog.onRemoveFavourite = onRemoveFavourite;
		dialog.onPurchased = onPurchased;
		dialog.productIcon.Set(skinId);
		dialog.productIcon.SetupForThemeRarity(ProductsTable.Instance.GetSkinRarity(skinId));
		dialog.UpdateUI();
		return dialog;
	}

	void UpdateUI()
	{
		Theme theme = Theme.Get(skinId);
		nameLabel.text = theme.Name;
		// Shows owned over required, e.g. "3/10", only for themes that fragments can be exchanged
		// for; otherwise the label is blank.
		fragmentLabel.text = theme.IsFragmentExchangable ? theme.Fragment.AmountOwnCapped + "/" + theme.Fragment.AmountRequiredToExchange : string.Empty;

		bool owned = InventoryTable.Instance.HasProduct(skinId);
		// A free skin counts as usable without being owned, so it gets no buy button and can still
		// be made a favourite.
		bool usable = owned || ProductsTable.Instance.IsFreeSkin(skinId);
		buyButton.gameObject.SetActive(!usable);
		if (!usable)
		{
			// The price widget is filled only when the buy button shows, and it uses the
			// discounted price.
			priceWidget.Setup(theme.DiscountedPrice.ConversionAttribute, theme.DiscountedPrice.Value);
		}
		bool favourite = ShopNewUIHelper.IsThemeFavorite(skinId);
		// A usable theme shows exactly one of the two favourite buttons; an unusable one shows
		// neither.
		setFavouriteButton.SetActive(usable && !favourite);
		removeFavouriteButton.SetActive(usable && favourite);
	}

	public void Buy()
	{
		int price;
		bool notEnough;
		// Only the notEnough result is used here. Any other reason for failing returns without a
		// message.
		if (!ProductPurchase.ValidateBuyable(skinId, out price, out _, out _, out notEnough, out _))
		{
			if (notEnough)
			{
				// The shop offered is the one assumed for the currency of the full price.
				ConversionKey currency = Theme.Get(skinId).FullPrice.ConversionAttribute.conversionKey;
				string message = Locale.Strings.themeShopDialog_CurrencyNotEnough.Replace("XXXXX", CurrencyHelper.GetDisplayName(currency));
				MsgBox.TwoOptions(Locale.Strings.error, message, EasyShopHelper.GetShopDisplayName(EasyShopHelper.GetAssumedShopType(currency)), Locale.Strings.cancel, () =>
				{
					// This dialog closes before the shop dialog opens.
					AnimateClose();
					ShopDialogNewUI.Show(EasyShopHelper.GetAssumedShopType(currency), null, null);
				}, null);
			}
			return;
		}

		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		// The amount shown is the price returned by ValidateBuyable, while the currency name comes
		// from the full price.
		string confirm = Locale.Strings.themeShopDialog_ConfirmExchange.Replace("XXXXX", Theme.Get(skinId).Name).Replace("YYYYY", price + " " + CurrencyHelper.GetDisplayName(Theme.Get(skinId).FullPrice.ConversionAttribute));
		MsgBox.YesNo(Locale.Strings.theme_buySkin, confirm, () =>
		{
			// The purchase runs only after the player confirms.
			ProductPurchase.Purchase(skinId, r =>
			{
				if (r.ok)
				{
					// Currency widgets are resynced so that they show the balance after spending.
					CurrencyWidgetNewUI.SyncAllWidgets();
					if (onPurchased != null)
					{
						onPurchased();
					}
					MsgBox.OK(Locale.Strings.themeShopHeader, Locale.Strings.EasyShopDialog_BuySuccessMessage.Replace("XXXXX", Theme.Get(skinId).Name));
				}
				else
				{
					MsgBox.OK(Locale.Strings.error, Locale.Strings.unableToBuySong.Replace("XXXXX", r.errorcode.ToString()) + "\n" + r.errorMessage);
				}
				// Runs after both success and failure, so a successful buy hides the buy button
				// and shows the favourite button.
				UpdateUI();
			});
		});
	}

	public void SetFavourite()
	{
		if (onSetFavourite != null)
		{
			onSetFavourite();
		}
		UpdateUI();
	}

	public void RemoveFavourite()
	{
		if (onRemoveFavourite != null)
		{
			onRemoveFavourite();
		}
		UpdateUI();
	}
}
