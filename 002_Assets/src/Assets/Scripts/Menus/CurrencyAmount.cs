/*
 * Shows the player's current amount of one currency, optionally narrowed by trigger values, as
 * plain digits in the UILabel on the same GameObject. Set stores the currency and reads the amount
 * at once, and SyncAllWidgets re-reads it for every active instance after balances change.
 */
using UnityEngine;

public class CurrencyAmount : MonoBehaviour
{
    UILabel label;

    private void Awake()
    {
        label = gameObject.GetComponent<UILabel>();
        // With no label on this object the component removes itself, so it does not stay attached
        // where it cannot show anything.
        if (label == null) {
            Destroy(this);
        }
    }

    public ConversionKey Currency { get; private set; }
    public int? Trigger { get; private set; }
    public int? Trigger2 { get; private set; }
    public int  CurrentValue { get; private set; }

    public void Set(ConversionAttribute conversionAttribute) {
        Set(conversionAttribute.conversionKey, conversionAttribute.triggers == null ? null : (int?)conversionAttribute.triggers, conversionAttribute.triggers2 == null ? null : (int?)conversionAttribute.triggers2);
    }

    public void Set(ConversionKey currency, int? triggers, int? triggers2 = null)
    {
        Currency = currency;
        Trigger = triggers;
        Trigger2 = triggers2;
        SyncCurrentValue();
    }

    void UpdateUI()
    {
        label.text = CurrentValue.ToString();
    }

    public void SyncCurrentValue()
    {
        CurrentValue = CurrencyHelper.GetCurrentAmount(Currency, Trigger, Trigger2);
        UpdateUI();
    }

    public static void SyncAllWidgets() {
        CurrencyAmount[] widgets = FindObjectsOfType<CurrencyAmount>();
        foreach (CurrencyAmount w in widgets) {
            w.SyncCurrentValue();
        }
    }
}
