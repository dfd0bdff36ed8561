/*
 * One daily-login board cell: Setup shows the reward's currency sprite, its amount as "x value",
 * and a day label built from the localized template.
 */
using System;
using UnityEngine;

public class DailyLogInItem : MonoBehaviour
{
    public CurrencySprite currency;
    public PriceWidget priceWidget;
    public GameObject lightBackground;
    public GameObject root;
    public UISprite frame;
    public UILabel dateLabel;
    public int dateNumber;

    public void ShowLight()
    {
        lightBackground.SetActive(true);
    }

    public void Setup(ConversionAttribute atr, string value)
    {
        currency.Set(atr); // update sprite
        priceWidget.valueLabel.text = "x " + value; // Change text
        if (Locale.Strings.DailyLogin_dayWithNumber != null)
        {
            // XXXXX becomes dateNumber, so dateNumber must be assigned before Setup. When the
            // template is null the label keeps its previous text.
            dateLabel.text = Locale.Strings.DailyLogin_dayWithNumber.Replace("XXXXX", dateNumber.ToString());
        }
    }
}
