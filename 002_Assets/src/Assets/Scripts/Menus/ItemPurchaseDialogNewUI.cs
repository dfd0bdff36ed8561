/*
 * Purchase popup with two layouts: a confirm view where the player picks a quantity and the price
 * follows it, and a not-enough view that offers a trip to the shop. Each Setup call fills one
 * layout and arms isReady. Purchase or GoToShop then fires its callback once and disarms it, and
 * destroys the dialog only when no callback was given.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemPurchaseDialogNewUI : InfoDialogNewUI
{
    public Image itemIcon;
    public Image currencyIcon;
    public Text itemName;
    public Text totalAmountText;
    public Text totalPriceText;
    public Text notEnoughTitle;
    public Text notEnoughDescription;
    public GameObject confirmLayout;
    public GameObject notEnoughLayout;

    public GameObject totalAmountBar;

    int itemPrice;
    /// <summary>
    /// The quantity being bought; it starts at 1 and stays between 1 and 100.
    /// </summary>
    int repeat = 1;
    int totalPrice;

    int userAmount;
    ConversionKey currency;

    System.Action<int> confirmCallback;
    System.Action cancelCallback;
    System.Action goShopCallback;

    /// <summary>
    /// Keeps a second click from firing the callback again before the dialog closes.
    /// </summary>
    bool isReady = false;

    public void SetupConfirmData(string spriteName, string itemName, int itemPrice, int userAmount, ConversionKey currencyType, System.Action<int> confirmCallback, System.Action cancelCallback, bool isRepeatable = true)
    {
        this.confirmLayout.SetActive(true);
        this.notEnoughLayout.SetActive(false);

        this.itemIcon.sprite = GlobalManager.instance.GetSprite(spriteName);
        // ThapCoin gets its own icon; every other currency shows the ThapPoint icon.
        this.currencyIcon.sprite = GlobalManager.instance.GetSprite(currencyType == ConversionKey.ThapCoin ? "conversion_ThapCoin" : "conversion_ThapPoint");

        this.confirmCallback = confirmCallback;
        this.cancelCallback = cancelCallback;

        this.currency = currencyType;
        this.itemName.text = itemName;
        totalPrice = this.itemPrice = itemPrice;
        this.userAmount = userAmount;
        totalAmountText.text = repeat.ToString();
        totalPriceText.text = (repeat * itemPrice).ToString();

        // Non-repeatable items hide the quantity controls.
        totalAmountBar.SetActive(isRepeatable);
        isReady = true;
    }

    public void Cancel() {
        cancelCallback?.Invoke();
        AnimateClose();
    }

    public void SetupNotEnoughData(string title, string description, System.Action confirmCallback, System.Action cancelCallback)
    {
        this.confirmLayout.SetActive(false);
        this.notEnoughLayout.SetActive(true);

        notEnoughTitle.text = title;
        notEnoughDescription.text = description;

        goShopCallback = confirmCallback;
        this.cancelCallback = cancelCallback;

        isReady = true;
    }

    public void Purchase()
    {
        if (isReady)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
            isReady = false;
            if (confirmCallback != null)
            {
                // The chosen quantity goes to the caller; the dialog is not closed here.
                confirmCallback(repeat);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void GoToShop()
    {
        if (isReady)
        {
            isReady = false;
            if (goShopCallback != null)
            {
                goShopCallback();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void DecreaseAmount()
    {
        if (repeat > 1)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
            repeat--;
            totalAmountText.text = repeat.ToString();
            totalPrice = repeat * itemPrice;
            totalPriceText.text = (repeat * itemPrice).ToString();
        }
    }
    public void IncreaseAmount()
    {
        // One more is allowed only while it is still affordable: with a price of 30 and 100 owned,
        // the quantity goes 1→2→3 and then stops, since 90 > 100 − 30.
        if (repeat < 100 && totalPrice <= userAmount - itemPrice)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
            repeat++;
            totalAmountText.text = repeat.ToString();
            totalPrice = repeat * itemPrice;
            totalPriceText.text = (repeat * itemPrice).ToString();
        }
    }
}
