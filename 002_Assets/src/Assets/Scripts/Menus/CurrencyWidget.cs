/*
 * A clickable currency counter. Set picks the currency, updates the child CurrencySprite, reads
 * the current amount and chooses the shop the button opens. The label shows the stored amount plus
 * a temporary offset: AddTemporaryValue raises that offset, and it is copied to every other widget
 * of the same currency unless either side opts out. VIP shows remaining time instead of a count,
 * and SyncAllWidgets re-reads amounts for every active widget.
 */
using UnityEngine;

public class CurrencyWidget : MonoBehaviour {
    public UILabel valueLabel;
    public ConversionKey startCurrency;
    public int startTrigger;
    public CurrencySprite currencySprite;

    public EasyShopType easyShopType;

    /// <summary>
    /// When true, this widget neither broadcasts its temporary offset nor receives the offsets of
    /// other widgets.
    /// </summary>
    internal bool ignoreTempAddedValueReflection = false;

    bool isset;
    Vector3 startFontSize;
    const int allowDigits = 5;

    int _tempAddedValue;


    private void Awake() {
        this.startFontSize = valueLabel.gameObject.transform.localScale;

        // Inspector defaults are skipped when Set has already run or no start currency is
        // configured.
        if (!isset && startCurrency != ConversionKey.None) {
            int? trigger = startTrigger > 0 ? (int?)startTrigger : null;
            Set(startCurrency, trigger);
        }

        UIAnchor anchor = base.GetComponentInChildren<UIAnchor>();
        anchor.pixelOffset = new Vector2(anchor.pixelOffset.x, 0);

        // Refreshes the text once the label starts; OnDestroy removes this handler again.
        this.valueLabel.OnStartEvent += ValueLabel_OnStartEvent;
    }

    private void OnDestroy() {
        this.valueLabel.OnStartEvent -= ValueLabel_OnStartEvent;
    }

    void OnButtonClicked() {
        if (this.easyShopType != EasyShopType.None) {
            // Clicking the VIP counter while the VIP shop is open shows the VIP info dialog
            // instead; the caption string includes the loaded scene name.
            if (easyShopType == EasyShopType.VIP && EasyShopDialog.Instance != null && EasyShopDialog.Instance.ShopType == easyShopType) {
                VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.Default, $"CurrencyWidget_{Application.loadedLevelName}");
            } else {
                if (EasyShopDialog.Instance != null && EasyShopDialog.Instance.ShopType == easyShopType) {
                    // We are already in that shop.
                    return;
                }

                EasyShopDialog.Show(easyShopType);
            }
        }
    }

    private void ValueLabel_OnStartEvent() {
        UpdateUI();
    }

    public int TempAddedValue {
        get { return _tempAddedValue; }
        private set {
            _tempAddedValue = value;

            if (!ignoreTempAddedValueReflection) {
                // The other widgets' backing field is written directly, not the property, so the
                // copy does not broadcast again.
                CurrencyWidget[] widgets = FindObjectsOfType<CurrencyWidget>();
                foreach (CurrencyWidget w in widgets) {
                    if (w != this && w.Currency == Currency && !w.ignoreTempAddedValueReflection) {
                        w._tempAddedValue = TempAddedValue;
                        w.UpdateUI();
                    }
                }
            }
        }
    }
    public int CurrentValue { get; private set; }
    public float CurrentValueFloat { get; private set; }

    public int CurrentBiasedValue => CurrentValue + TempAddedValue;
    
    public void UpdateUI() {
        int actualValue = this.CurrentValue + this.TempAddedValue;
        // n0 groups thousands and shows no decimals, e.g. 12000 plus an offset of 345 shows as
        // 12,345 in an English culture.
        this.valueLabel.text = (this.Currency == ConversionKey.VIP) ? VIPHelper.ToVIPTimeString(this.CurrentValueFloat) : actualValue.ToString("n0");
    }

    public ConversionKey Currency { get; private set; }
    public int? Trigger { get; private set; }

    public void Set(ConversionAttribute conversionAttribute) {
        Set(conversionAttribute.conversionKey, conversionAttribute.triggers == null ? null : (int?)conversionAttribute.triggers);
    }

    public void Set(ConversionKey currency, int? triggers) {
        this.Currency = currency;
        this.Trigger = triggers;
        this.currencySprite.Set(currency, triggers);
        SyncCurrentValue();

        // None keeps the easyShopType set in the inspector.
        if (currency != ConversionKey.None) {
            easyShopType = EasyShopHelper.GetAssumedShopType(currency);
        }

        isset = true;

        // Currencies that CurrencyHelper flags as Thapster-mode-only hide the whole widget.
        if (CurrencyHelper.IsThapsterModeOnly(currency)) {
            gameObject.SetActive(false);
        }
    }

    public void AddTemporaryValue(int amount) {
        TempAddedValue += amount;
        UpdateUI();
    }

    public void SyncCurrentValue() {
        if (Currency == ConversionKey.VIP) {
            // TimeRemain is divided by 3600, so 7200 becomes 2.0, the value the VIP time string is
            // built from.
            CurrentValueFloat = (float)VIPManagerInstance.Instance.TimeRemain() / 60.0f / 60.0f;
        } else {
            CurrentValue = CurrencyHelper.GetCurrentAmount(Currency, Trigger);
        }
        UpdateUI();
    }

    public static void SyncAllWidgets() {
        CurrencyWidget[] widgets = FindObjectsOfType<CurrencyWidget>();
        foreach (CurrencyWidget w in widgets) {
            w.SyncCurrentValue();
        }
    }
}
