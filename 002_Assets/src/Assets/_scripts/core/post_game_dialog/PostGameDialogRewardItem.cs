/*
 * One reward cell that shows a currency icon and an amount, and can turn on spin-highlight and
 * received markers. When the reward was converted from a theme, the cell first shows that theme
 * fragment with amount 1. PlayReceiveAnimation then reveals the replacement currency.
 */
using UnityEngine;

public class PostGameDialogRewardItem : MonoBehaviour
{
    public GameObject spinHighlight;
    public GameObject received;
    public UILabel amount;
    public CurrencySprite currencySprite;
    public CurrencySprite currencySpriteReplacement;
    public UITweener currencySpriteReplacementAnimation;
    public UILabel currencyReplacementAmount;

    private bool hasReplacement;

    void Awake()
    {
        currencySpriteReplacement.gameObject.SetActive(false);
    }

    public void SetReward(RandomRewardEntry entry)
    {
        // Converted rewards keep the replacement icon and amount hidden until the receive
        // animation reveals them.
        if (entry.ConvertFromTheme.HasValue)
        {
            hasReplacement = true;
            currencySprite.Set(ConversionAttribute.From(ConversionKey.TF, null, entry.ConvertFromTheme.Value.Id));
            currencySpriteReplacement.Set(entry.conversionAttribute);
            currencyReplacementAmount.text = entry.value.ToString();
            amount.text = "1";
        }
        else {
            currencySprite.Set(entry.conversionAttribute);
            amount.text = entry.value.ToString();
        }
    }

    public void SetSpinHighlight(bool on)
    {
        spinHighlight.SetActive(on);
    }

    public void SetReceived(bool on)
    {
        received.SetActive(on);
    }

    public void PlayReceiveAnimation()
    {
        if (hasReplacement)
        {
            currencySpriteReplacement.gameObject.SetActive(true);
            currencySpriteReplacementAnimation.enabled = true;
            // Rewards that were not converted play no extra animation here.
            amount.text = "Own";
        }
    }
}
