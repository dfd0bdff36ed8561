/*
 * Displays one reward entry on the carousel as its currency sprite and an amount label such as
 * "x50".
 */
using UnityEngine;

public class RandomRewardCarouselItem : MonoBehaviour
{
    public CurrencySprite currencySprite;
    public UILabel amount;
    public UISprite frame;

    public void Set(RandomRewardEntry rewardEntry)
    {
        currencySprite.Set(rewardEntry.conversionAttribute);
        amount.text = "x" + rewardEntry.value;
    }
}
