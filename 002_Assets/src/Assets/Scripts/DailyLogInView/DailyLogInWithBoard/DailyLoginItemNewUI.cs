/*
 * One daily-login board cell in the uGUI layout: Setup fills the sprite, the amount text and the
 * day label, and ShowLight marks the cell as today.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DailyLoginItemNewUI : MonoBehaviour
{
	public CurrencySpriteNewUI currency;
	public PriceWidgetNewUI priceWidget;
	public GameObject lightBackground;
    public GameObject todayIcon;
    public GameObject root;
    public Canvas canvas;
	public Text dateLabel;
	public int dateNumber;

    /// <summary>
    /// Called through MarkThisDay in DailyLoginDialogNewUI, together with a higher sorting order
    /// and a larger scale.
    /// </summary>
    public void ShowLight()
	{
		lightBackground.SetActive(true);
        todayIcon.SetActive(true);
    }

    public void Setup(ConversionAttribute atr, string value)
    {
        currency.Set(atr); // update sprite
        priceWidget.valueLabel.text = "x " + value; // Change text
        if (Locale.Strings.DailyLogin_dayWithNumber != null)
        {
            // dateNumber must be set before this runs; the dialog assigns it just before calling
            // Setup.
            dateLabel.text = Locale.Strings.DailyLogin_dayWithNumber.Replace(
                "XXXXX", dateNumber.ToString());
        }
    }
}
