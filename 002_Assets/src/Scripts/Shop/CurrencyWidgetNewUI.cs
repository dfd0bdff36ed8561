/*
 * Displays one currency's amount as a label, optionally with a matching icon, and opens the
 * related shop. Set picks the currency, forwards it to the CurrencySpriteNewUI, reads the amount
 * and infers the shop type. The label shows the stored amount plus a temporary offset added
 * through AddTemporaryValue. That offset is copied to every other active widget of the same
 * currency so they all show one figure. VIP is held as a float and formatted as time instead.
 */
using UnityEngine;
using UI = UnityEngine.UI;


public class CurrencyWidgetNewUI : MonoBehaviour
{
	public UI.Text valueLabel;
	
	public ConversionKey startCurrency;
	public int startTrigger;

	public CurrencySpriteNewUI currencySprite;

	public EasyShopType easyShopType;

	internal bool ignoreTempAddedValueReflection;

	bool isset = false;
	Vector3 startFontSize;
	const int allowDigits = 5;

	private void Awake()
	{

		startFontSize = valueLabel.gameObject.transform.localScale;

		// The isset check keeps a Set call that ran before Awake from being replaced by the
		// inspector's start values; a start currency of None leaves the widget unset.
		if (!isset && startCurrency != ConversionKey.None)
		{
			int? trigger = startTrigger > 0? startTrigger : (int?)null;
			Set(startCurrency, trigger);
		}
	}

	private void OnDestroy()
	{
	}

	private void OnButtonClicked()
	{
		if (easyShopType == EasyShopType.None)
			return;

		// The VIP test comes before the already-open test, so with the VIP shop open a click shows
		// the VIP info dialog instead of being ignored.
		if (easyShopType == EasyShopType.VIP && ShopDialogNewUI.Instance != null && ShopDialogNewUI.Instance.ShopType == easyShopType)
		{
			VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.Default, "CurrencyWidget_" + Application.loadedLevelName);
			return;
		}

		// shop of this type is already open
		if (ShopDialogNewUI.Instance != null && ShopDialogNewUI.Instance.ShopType == easyShopType)
			return;

		ShopDialogNewUI.Show(easyShopType, null, null, false, true, 0, string.Empty);
	}

	private void ValueLabel_OnStartEvent()
	{
		UpdateUI();
	}


	private int _tempAddedValue = 0;
	public int TempAddedValue { get { return _tempAddedValue; } private set { 
			_tempAddedValue = value;
			if (!ignoreTempAddedValueReflection)
			{
				CurrencyWidgetNewUI[] widgets = GameObject.FindObjectsOfType<CurrencyWidgetNewUI>();
				foreach (var widget in widgets) { 
					if (widget != this && widget.Currency == this.Currency && !widget.ignoreTempAddedValueReflection)
					{
						// Writing the peer's backing field rather than its property keeps the peer
						// from broadcasting again, so the copy goes only one level deep.
						widget._tempAddedValue = this.TempAddedValue;
						widget.UpdateUI();
					}
				}
			}
		} }

	private int _currentValue;
	public int CurrentValue { get { return _currentValue; } private set { _currentValue = value; } }
	
	private float _currentValueFloat;
	public float CurrentValueFloat { get { return _currentValueFloat; } private set { _currentValueFloat = value; } }

	public int CurrentBiasedValue { get { return this._currentValue + this.TempAddedValue; } }

	public void UpdateUI()
	{
		int currentAmount = this.CurrentValue + this.TempAddedValue;

		// VIP special
		valueLabel.text = this.Currency == ConversionKey.VIP? VIPHelper.ToVIPTimeString(CurrentValueFloat) : currentAmount.ToString("n0");
	}
	
	public ConversionKey Currency { get; private set; }
	public int? Trigger { get; private set; }
	
	public void Set( ConversionAttribute conversionAttribute )
	{
		Set ( conversionAttribute.conversionKey, (int?)conversionAttribute.triggers);
	}

	public void Set( ConversionKey currency, int? triggers )
	{
		this.Currency = currency;
		this.Trigger = triggers;
		
		if (currencySprite != null)
		{
			currencySprite.Set(currency, triggers);
		}
		
		this.SyncCurrentValue();

		// easy shop panel
		if (currency != ConversionKey.None)
		{
			easyShopType = EasyShopHelper.GetAssumedShopType(currency);
		}
		isset = true;
		if( CurrencyHelper.IsThapsterModeOnly( currency ) ) {
			this.gameObject.SetActive(false);
        }
        
	}

	public void AddTemporaryValue( int amount ) {
		// Offsets accumulate: with CurrentValue 1000, adding 200 and then 50 shows 1,250, with n0
		// grouping that follows the current culture.
		this.TempAddedValue = this.TempAddedValue + amount;

		UpdateUI();

	}

	public void SyncCurrentValue() { 
		if ( this.Currency == ConversionKey.VIP )
		{
			// TimeRemain is divided by 3600 before VIPHelper formats it; for example, 7200 gives
			// 2.0.
			CurrentValueFloat = VIPManagerInstance.Instance.TimeRemain() / 60f /60f;
		}
		else
		{
			CurrentValue = CurrencyHelper.GetCurrentAmount(this.Currency, this.Trigger);
		}
		UpdateUI();
	}

	
	public static void SyncAllWidgets() {
		CurrencyWidgetNewUI[] widgets = GameObject.FindObjectsOfType<CurrencyWidgetNewUI>();
		foreach ( var widget in widgets ) { 
			widget.SyncCurrentValue();
		}
	}
}
