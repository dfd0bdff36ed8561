/*
 * Sets up the theme buy button. For fragment-exchangeable themes it shows the fragment currency
 * sprite and an owned/required count; for example, 3 owned of 10 gives "3/10". For other themes it
 * shows the coin or point price with its sprite and widget, or hides the price when neither
 * applies. DisableButton_NoVIP turns off the collider and swaps the price for the localized
 * VIP-only label.
 */
using UnityEngine;

public class GuardiansDialogBuyButton : MonoBehaviour
{
    public UILabel buyLabel;
    public UILabel normalLabel;
    public GameObject priceRoot;
    public BoxCollider buttonCollider;
    public CurrencySprite currencySprite;
    public CurrencyWidget currencyWidget;

    public void EnableButton(string themeProductId)
    {
        // Restores the collider and the label that DisableButton_NoVIP changed.
        buttonCollider.enabled = true;
        buyLabel.gameObject.SetActive(true);
        normalLabel.gameObject.SetActive(false);

        // If the theme is fragment-exchangable
        if (Theme.Get(themeProductId).IsFragmentExchangable)
        {
            // Hide currency
            priceRoot.SetActive(true);
            // In this branch the price root and the fragment sprite are turned on; only the
            // currency widget is hidden.
            currencySprite.gameObject.SetActive(true);
            currencySprite.Set(ThemeFragment.Get(themeProductId).ConversionAtrribute);

            currencyWidget.gameObject.SetActive(false);

            // Show fragments
            buyLabel.text = ThemeFragment.Get(themeProductId).AmountOwnCapped + "/" + ThemeFragment.Get(themeProductId).AmountRequiredToExchange;
        }
        else// Normal
        {
            // Coin is checked before point, so a skin that can be bought with either shows the
            // coin price.
            if (ProductsTable.Instance.IsTCPurchasableSkin(themeProductId))
            {
                priceRoot.SetActive(true);
                currencySprite.gameObject.SetActive(true);
                currencySprite.Set(ConversionAttribute.From(ConversionKey.ThapCoin, null, null, null));

                currencyWidget.gameObject.SetActive(true);
                currencyWidget.Set(ConversionAttribute.From(ConversionKey.ThapCoin, null, null, null));

                buyLabel.text = ProductsTable.Instance.GetSkinPurchaseTCPrice(themeProductId).ToString();
            }
            else if (ProductsTable.Instance.IsTPPurchasableSkin(themeProductId))
            {
                priceRoot.SetActive(true);
                currencySprite.gameObject.SetActive(true);
                currencySprite.Set(ConversionAttribute.From(ConversionKey.ThapPoint, null, null, null));

                currencyWidget.gameObject.SetActive(true);
                currencyWidget.Set(ConversionAttribute.From(ConversionKey.ThapPoint, null, null, null));

                buyLabel.text = ProductsTable.Instance.GetSkinPurchaseTPPrice(themeProductId).ToString();
            }
            else
            {
                // With no known currency the button stays clickable but shows no price.
                priceRoot.SetActive(false);
                currencySprite.gameObject.SetActive(false);
                currencyWidget.gameObject.SetActive(false);

                buyLabel.text = string.Empty;
            }
        }
    }

    public void DisableButton_NoVIP()
    {
        priceRoot.SetActive(false);
        buttonCollider.enabled = false;
        currencySprite.gameObject.SetActive(false);
        buyLabel.gameObject.SetActive(false);
        normalLabel.gameObject.SetActive(true);
        normalLabel.text = Locale.Strings.GuardianDialog_freeVIP;
        currencyWidget.gameObject.SetActive(false);
    }
}
