/*
 * Shows the current amount of one currency in a Text on the same GameObject. Set stores the
 * currency and trigger values and at once re-reads the amount from CurrencyHelper.
 * SyncCurrentValue refreshes one widget, and SyncAllWidgets refreshes every active one in the
 * loaded scenes.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class CurrencyAmountNewUI : MonoBehaviour
{
	private UI.Text label;
	
	private void Awake()
	{
		label = gameObject.GetComponent<UI.Text>();
		// Without a Text, the component removes itself and leaves the GameObject in place.
		if (label == null) Destroy(this);
	}

	public ConversionKey Currency { get; private set; }
	public int? Trigger { get; private set; }
	public int? Trigger2 { get; private set; }

	public int CurrentValue { get; private set; }

	public void Set( ConversionAttribute conversionAttribute )
	{
		Set ( conversionAttribute.conversionKey, (int?)conversionAttribute.triggers, (int?)conversionAttribute.triggers2);
	}

	public void Set( ConversionKey currency, int? triggers, int? triggers2 = null ) {
		this.Currency = currency;
		this.Trigger = triggers;
		this.Trigger2 = triggers2;

		this.SyncCurrentValue();
	}

	private void  UpdateUI(){
        label.text = CurrentValue.ToString();
	}

	public void SyncCurrentValue() { 
		this.CurrentValue = CurrencyHelper.GetCurrentAmount(this.Currency, this.Trigger, this.Trigger2);
		UpdateUI();
	}

	
	public static void SyncAllWidgets() {
		CurrencyAmountNewUI[] widgets = GameObject.FindObjectsOfType<CurrencyAmountNewUI>();
		foreach ( var widget in widgets ) { 
			widget.SyncCurrentValue();
		}
	}
}
