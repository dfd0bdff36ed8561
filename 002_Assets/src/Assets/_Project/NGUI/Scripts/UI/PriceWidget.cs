/*
 * Shows a currency sprite beside an amount on an NGUI label. Int amounts are shrunk when longer
 * than five digits and then formatted, after which the string overload sets the sprite, pads the
 * text and may hide the whole object.
 */
using UnityEngine;

public class PriceWidget : MonoBehaviour
{
	public UISprite sprite;
	public UILabel valueLabel;
	public bool isPreGame;

	private Vector3 startFontSize;

	const int allowDigits = 5;

	void Awake()
	{
		startFontSize = valueLabel.gameObject.transform.parent.localScale;
	}

	public void Setup(ConversionAttribute conversionAttribute, int value)
	{
		Setup(conversionAttribute.conversionKey, value);
	}

	public void Setup(ConversionKey currency, int value)
	{
		valueLabel.transform.parent.localScale = startFontSize;

		// Digit count of a positive value: 1234567 gives Log10 ≈ 6.09, plus 1 is 7.09, floored to
		// 7, so the scale below is 5/7 ≈ 0.71.
		int floor = (int)Mathf.Floor(Mathf.Log10(value) + 1);
		if (floor > allowDigits)
		{
			float scale = allowDigits / (float)floor;
			valueLabel.transform.parent.localScale = new Vector3(startFontSize.x * scale, startFontSize.y * scale, 1);
		}

		Setup(currency, value.ToString("n0"));
	}

	public void Setup(ConversionKey currency, string value)
	{
		EasyShopHelper.SetupCurrencySprite(sprite, currency);

		var outputValue = value;

		if (currency == ConversionKey.None)
		{
			sprite.enabled = false;
		}
		else if (string.IsNullOrEmpty(outputValue))
		{
			outputValue = string.Empty;
		}
		else if (!isPreGame)
		{
			outputValue = "     " + outputValue;
		}
		else
		{
			outputValue = " " + outputValue;
		}

		valueLabel.text = outputValue;

		if (CurrencyHelper.IsThapsterModeOnly(currency))
		{
			gameObject.SetActive(false);
		}
	}
}
