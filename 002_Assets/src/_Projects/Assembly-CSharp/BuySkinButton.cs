/*
 * Runs the purchase flow for the theme currently selected in skinToggleGroup. OnClickBuy looks up
 * the Theme and builds a confirmation message whose wording depends on whether fragments can be
 * exchanged. On confirmation it calls ProductPurchase.Purchase, records analytics, and offers to
 * set the theme as favorite before refreshing themeShop. IsEnoughCurrency checks the balance and
 * shows its own error dialog. ConfirmCallback and ExecuteProductPurchase form a second path that
 * rejects owned themes, picks the currency from ProductsTable and reports failures. Each method
 * reads the selection again, so a toggle must be selected whenever they run.
 */
using System;
using UnityEngine;

public class BuySkinButton : MonoBehaviour
{
    public ThemeShopManager themeShop;
    public NGUIToggleGroup skinToggleGroup;
    public AudioClip sfx_clickBuy;
    public AudioClip sfx_buyComfirm;



    #region Data
    internal EasyShopDialog dialog;
    #endregion data



    #region logic
    public void OnClickBuy()
    {
        // Requires a selected toggle; with none, GetSelectingGameObjectToggle returns null.
        string productId = skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<NGUIToggle>().id;
        if (string.IsNullOrEmpty(productId))
        {
            return;
        }
        if (!Theme.IsValidTheme(productId))
        {
            return;
        }
        // Theme.Get is reached only for ids that passed IsValidTheme.
        Theme theme = Theme.Get(productId);

        string message = string.Empty;
        string themeName = theme.Name;

        // Captured at click time, before the purchase, so the tracked percentage reflects the
        // fragments held before buying.
        int ownedFragment = theme.Fragment.AmountOwnCapped;
        string currencyName = string.Empty;
        string conversionKeyString = string.Empty;
        string yesBtnString = Locale.Strings.yes;
        string noBtnString = Locale.Strings.no;
        int price = 0;
        // Only the two known currencies set a price and a label; any other key leaves price at 0
        // and both strings empty.
        switch (theme.FullPrice.ConversionAttribute.conversionKey)
        {
            case ConversionKey.ThapCoin:
                conversionKeyString = Locale.Strings.TCs;
                price = ProductsTable.Instance.GetSkinPurchaseTCPrice(productId);
                currencyName = Locale.Strings.TCs;
                break;
            case ConversionKey.ThapPoint:
                conversionKeyString = Locale.Strings.TPs;
                price = ProductsTable.Instance.GetSkinPurchaseTPPrice(productId);
                currencyName = Locale.Strings.TPs;
                break;
        }

        // Themes without fragment exchange are checked for funds before the dialog. A shortfall
        // ends the method here, after IsEnoughCurrency has shown its own message.
        if (!theme.IsFragmentExchangable)
        {
            if (!IsEnoughCurrency())
            {
                return;
            }
            // XXXXX and YYYYY are placeholders in the localized text, replaced with the theme name
            // and with the price plus currency.
            message = Locale.Strings.themeShopDialog_ConfirmExchange.Replace("XXXXX", themeName).Replace("YYYYY", price.ToString() + " " + conversionKeyString);
        }
        else
        {

            // Fragment-exchangeable themes skip the upfront funds check; this step only chooses
            // the message wording.
            if (theme.Fragment.HasEnoughFragmentsToExchange)
            {
                message = Locale.Strings.GuardianDialog_buyStation_message_fragment_enough.Replace("XXXXX", themeName);
            }
            else
            {
                // The bracketed hex codes are NGUI color tags: the missing fragment count is shown
                // in red, then the color returns to white.
                message = Locale.Strings.GuardianDialog_buyStation_message_fragment_notenough.Replace("XXXXX", "[FF0000]" + theme.Fragment.AmountNeededMoreToExchange + "[FFFFFF]").Replace("YYYYY", theme.DiscountedPrice.Value + " " + currencyName + " [FFFFFF]");
            }
        }


        // The yes callback runs the purchase; no callback is passed for the other button, so
        // declining runs nothing here.
        MsgBox.TwoOptions(Locale.Strings.theme_buySkin, message, yesBtnString, noBtnString, delegate()
        {


            // Funds are checked again at confirm time unless fragments already cover the exchange.
            // For fragment-exchangeable themes this is the only funds check.
            if (!theme.Fragment.HasEnoughFragmentsToExchange)
            {
                if (!IsEnoughCurrency())
                {
                    return;
                }
            }

            ProductPurchase.Purchase(productId, delegate(ProductPurchaseResponse r)
            {
                // A failed response is not reported on this path; no dialog appears.
                if (r.ok)
                {
                    // tracking

                    if (theme.Fragment.AmountRequiredToExchange > 0)
                    {
                        float percentBuy = 0;
                        if (ownedFragment == 0)
                        {
                            percentBuy = 0;
                        }
                        else
                        {
                            // Example: 3 owned of 10 required gives 30. The cast to float avoids
                            // integer division, which would give 0.
                            percentBuy = (float)ownedFragment / (float)theme.Fragment.AmountRequiredToExchange * 100;
                        }

                        string s = "buy theme with fragment " + percentBuy.ToString() + "%";
                        string displayName = ProductsTable.Instance.GetDisplayName(productId);
                        // The tracked value is the table price from the switch, not the discounted
                        // price.
                        long itemValue = price;
                        string itemCurrency = theme.FullPrice.ConversionAttribute.conversionKey.ToString();

                        MeldaniaAnalyticsTagManager.TrackEventTheme(s, displayName, itemValue, itemCurrency);
                    }
                    else
                    {
                        string s = "buy theme";
                        string displayName = ProductsTable.Instance.GetDisplayName(productId);
                        long itemValue = price;
                        string itemCurrency = theme.FullPrice.ConversionAttribute.conversionKey.ToString();

                        MeldaniaAnalyticsTagManager.TrackEventTheme(s, displayName, itemValue, itemCurrency);
                    }

                    string skinName = ProductsTable.Instance.GetDisplayName(productId);
                    GlobalManager.PlaySFX(sfx_buyComfirm);
                    // Both answers refresh themeShop; only yes makes this theme the favorite
                    // first.
                    MsgBox.YesNo(Locale.Strings.themeShopHeader, Locale.Strings.EasyShopDialog_BuySuccessMessage.Replace("XXXXX", skinName) + "\n" + Locale.Strings.theme_setAsFavoriteTheme, delegate()
                    {
                        themeShop.SetFavorite(null, productId, true);
                        themeShop.UpdateUI();
                    }, delegate()
                    {
                        themeShop.UpdateUI();
                    }, false);
                }
            });
        }, null, false);

    }

    /// <summary>
    /// Decides affordability for the selected product, trying coin before point. The amount
    /// compared is theme.DiscountedPrice.Value; the table price only decides which branch applies.
    /// On a shortfall it shows an error whose first button opens the matching currency shop, and
    /// returns false. A product purchasable with neither currency returns false without any dialog.
    /// </summary>
    bool IsEnoughCurrency()
    {
        string productId = skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<NGUIToggle>().id;
        int tcPrice = ProductsTable.Instance.GetSkinPurchaseTCPrice(productId);
        int tpPrice = ProductsTable.Instance.GetSkinPurchaseTPPrice(productId);
        Theme theme = Theme.Get(productId);


        if (tcPrice != 0 && ProductsTable.Instance.IsTCPurchasableSkin(productId))
        {
            tcPrice = theme.DiscountedPrice.Value;
            if (AccountPortal.CurrentAccountThapCoin < tcPrice)
            {
                string contentString = Locale.Strings.themeShopDialog_CurrencyNotEnough;
                contentString = contentString.Replace("XXXXX", Locale.Strings.TCs);
                MsgBox.TwoOptions(Locale.Strings.error, contentString, Locale.Strings.shop_tcShop, "[BDBDBD]" + Locale.Strings.cancel, delegate()
                {
                    EasyShopDialog.Show(ConversionKey.ThapCoin, null);
                }, null, true);
                return false;
            }
            return true;
        }
        else if (tpPrice != 0 && ProductsTable.Instance.IsTPPurchasableSkin(productId))
        {

            tpPrice = theme.DiscountedPrice.Value;
            if (AccountPortal.CurrentAccountThapPoint < tpPrice)
            {
                string contentString = Locale.Strings.themeShopDialog_CurrencyNotEnough;
                contentString = contentString.Replace("XXXXX", Locale.Strings.TPs);
                MsgBox.TwoOptions(Locale.Strings.error, contentString, Locale.Strings.shop_tpShop, "[BDBDBD]" + Locale.Strings.cancel, delegate()
                {
                    EasyShopDialog.Show(ConversionKey.ThapPoint, null);
                }, null, true);
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Purchases only when the selected product has a nonzero price in a currency it is purchasable
    /// with; otherwise nothing happens.
    /// </summary>
    void ConfirmCallback()
    {
        string productId = skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<NGUIToggle>().id;
        int tcPrice = ProductsTable.Instance.GetSkinPurchaseTCPrice(productId);
        int tpPrice = ProductsTable.Instance.GetSkinPurchaseTPPrice(productId);

        if (tcPrice != 0 && ProductsTable.Instance.IsTCPurchasableSkin(productId))
        {
            ExecuteProductPurchase(skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<NGUIToggle>().id);
        }
        else if (tpPrice != 0 && ProductsTable.Instance.IsTPPurchasableSkin(productId))
        {
            ExecuteProductPurchase(skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<NGUIToggle>().id);
        }
    }

    void ExecuteProductPurchase(string productId)
    {
        if (string.IsNullOrEmpty(productId))
        {
            return;
        }
        // Owned themes are rejected with a message before any request is sent.
        if (InventoryTable.Instance.HasProduct(productId))
        {
            MsgBox.OK(Locale.Strings.error, Locale.Strings.themeAlreadyInInventory);
            return;
        }
        ProductPurchase.Purchase(productId, delegate(ProductPurchaseResponse r)
        {
            if (r.ok)
            {
                // tracking 
                string conversionKeyString = string.Empty;
                long itemValue = 0;
                string skinName = ProductsTable.Instance.GetDisplayName(productId);
                int tcPrice = ProductsTable.Instance.GetSkinPurchaseTCPrice(productId);
                int tpPrice = ProductsTable.Instance.GetSkinPurchaseTPPrice(productId);
                // Point is checked before coin here, the reverse of IsEnoughCurrency, so a product
                // listed in both is tracked as Gem with its point price.
                if (tpPrice != 0 && ProductsTable.Instance.IsTPPurchasableSkin(productId))
                {
                    itemValue = tpPrice;
                    conversionKeyString = "Gem";
                }
                else if (tcPrice != 0 && ProductsTable.Instance.IsTCPurchasableSkin(productId))
                {
                    itemValue = tcPrice;
                    conversionKeyString = "Coin";
                }
                else
                {
                    conversionKeyString = "None";
                }
                // A zero value, including the None case, uses the tracking calls that take no
                // price.
                if (itemValue > 0)
                {
                    MeldaniaAnalyticsTagManager.TrackEventGemCoinSpentTheme(conversionKeyString, skinName, itemValue);
                }
                else
                {
                    MeldaniaAnalyticsTagManager.TrackEventGemCoinSpentThemeNoPrice(conversionKeyString, skinName);
                }

                if (itemValue > 0)
                {
                    MeldaniaAnalyticsTagManager.TrackEventThemePurchasedCategory(themeShop.currentCategory, conversionKeyString, skinName, itemValue);
                    MeldaniaAnalyticsTagManager.TrackEventThemePurchaseCost(conversionKeyString, skinName, itemValue);
                }
                else
                {
                    MeldaniaAnalyticsTagManager.TrackEventThemePurchasedCategory(themeShop.currentCategory, conversionKeyString, skinName);
                    MeldaniaAnalyticsTagManager.TrackEventThemePurchaseCost(conversionKeyString, skinName);
                }
                // Screen tracking runs on every successful purchase, whatever the currency.
                MeldaniaAnalyticsTagManager.TrackScreenThemePurchased(skinName, themeShop.currentCategory);


                // tracking end
                string skinNameAfterPurchase = ProductsTable.Instance.GetDisplayName(productId);
                GlobalManager.PlaySFX(sfx_buyComfirm);
                MsgBox.YesNo(Locale.Strings.themeShopHeader, Locale.Strings.EasyShopDialog_BuySuccessMessage.Replace("XXXXX", skinNameAfterPurchase) + "\n" + Locale.Strings.theme_setAsFavoriteTheme, delegate()
                {
                    themeShop.SetFavorite(null, productId, true);
                    themeShop.UpdateUI();
                }, delegate()
                {
                    themeShop.UpdateUI();
                }, false);


            }
            else if (r.down)
            {
                MsgBox.OK("Error " + r.errorcode, Locale.Strings.connectionFailed);
            }
            else
            {
                MsgBox.OK("Error " + r.errorcode, Locale.Strings.connectionFailed);
            }
        });
    }
    #endregion logic
}
