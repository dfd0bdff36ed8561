/*
 * Switches a theme detail area between a coloured text line and a fragment count. Each setup
 * method shows its own element and hides the other.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopThemeDetailNewUI : MonoBehaviour
{
	public Text detailText;

	public GameObject fragmentLayout;
	public Text fragmentAmountText;

	public void SetupForText(string text, Color textColor)
	{
		detailText.text = text;
		detailText.color = textColor;
		fragmentLayout.SetActive(false);
		detailText.gameObject.SetActive(true);
	}

	public void SetupForThemeFragment(int rarity, ThemeFragment fragment)
	{
		// Shows owned over required, for example "3/10".
		fragmentAmountText.text = fragment.AmountOwn + "/" + fragment.AmountRequiredToExchange;
		
		fragmentLayout.SetActive(true);
		detailText.gameObject.SetActive(false);
	}
}
