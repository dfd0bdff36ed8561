/*
 * Uses the same digit-based shrink and five-space padding as PriceWidget, but a CurrencySprite
 * draws the icon and also takes an optional triggers count. Empty text clears the label, and
 * ConversionKey.None disables the sprite and leaves the text unpadded.
 */
using UnityEngine;

public class PriceWidget2 : MonoBehaviour
{
	public CurrencySprite currencySprite;
	public UISprite sprite;
	public UILabel valueLabel;

	private Vector3 startFontSize;

	const int allowDigits = 5;

	void Awake()
	{
		startFontSize = valueLabel.gameObject.transform.parent.localScale;
	}

	public void Setup(ConversionKey currency, int? triggers, int value)
	{
		// Restored from the Awake scale on each call so that a previous shrink doesn't carry over.
		valueLabel.transform.parent.localScale = startFontSize;

		int floor = (int)Mathf.Floor(Mathf.Log10(value) + 1);
		if (floor > allowDigits)
		{
			float scale = allowDigits / (float)floor;
			valueLabel.transform.parent.localScale = new Vector3(startFontSize.x * scale, startFontSize.y * scale, 1);
		}

		Setup(currency, triggers, value.ToString("n0"));
	}

	public void Setup(ConversionKey currency, int? triggers, string value)
	{
		currencySprite.Set(currency, triggers);
		var outputValue = value;

		if (currency == ConversionKey.None)
		{
			sprite.enabled = false;
		}
		else if (!string.IsNullOrEmpty(outputValue))
		{
			outputValue = "     " + outputValue;
		}
		else
		{
			outputValue = string.Empty;
		}

		valueLabel.text = outputValue;

		if (CurrencyHelper.IsThapsterModeOnly(currency))
		{
			gameObject.SetActive(false);
		}
	}
}
