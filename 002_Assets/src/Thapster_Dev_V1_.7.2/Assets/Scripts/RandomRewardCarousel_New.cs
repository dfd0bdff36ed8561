using UnityEngine.UI;
using UnityEngine;

public class RandomRewardCarouselItem_New : MonoBehaviour
{
    public RawImage themeImage;
    public Image frameImage;
    public Text amountText;
    public Image disableImage;

    public Image itemImage;

    private bool itemIsTheme;
    public bool IsTheme() { return itemIsTheme; }
    public string itemName;

    public void Set(RandomRewardEntry rewardEntry, int pos)
    {
        frameImage.gameObject.SetActive(false);
        disableImage.gameObject.SetActive(false);

        itemName = rewardEntry.conversionAttribute.ToString();

        if (rewardEntry.conversionAttribute.conversionKey == ConversionKey.Theme)
        {
            itemIsTheme = true;
            itemImage.gameObject.SetActive(false);
            this.themeImage.gameObject.GetComponent<ProductIcon_New>().Set(rewardEntry.conversionAttribute.productId);
            itemName = ProductsTable.Instance.GetDisplayName(rewardEntry.conversionAttribute.productId);
        }
        else if (rewardEntry.conversionAttribute.conversionKey == ConversionKey.TF)
        {
            itemIsTheme = true;
            itemImage.gameObject.SetActive(false);

            string s = null;
            switch (Theme.Get(rewardEntry.conversionAttribute.productId).Rarity)
            {
                case 1:
                    s = "Fragment_common_frame";
                    break;
                case 2:
                    s = "Fragment_uncommon_frame";
                    break;
                case 3:
                    s = "Fragment_rare_frame";
                    break;
                case 4:
                    s = "Fragment_legendary_frame";
                    break;
            }

            this.themeImage.gameObject.GetComponent<ProductIcon_New>().Set(rewardEntry.conversionAttribute.productId);

            if (!string.IsNullOrEmpty(s))
            {
                Sprite sprite = GlobalManager.instance.GetSpriteManager().GetSprite(s);
                if (sprite != null)
                {
                    frameImage.sprite = sprite;
                }
            }

            Theme themes = Theme.Get(rewardEntry.conversionAttribute.productId);
            itemName = ProductsTable.Instance.GetDisplayName(rewardEntry.conversionAttribute.productId) + " Fragment";
            frameImage.gameObject.SetActive(true);
        }
        else
        {
            itemIsTheme = false;
            this.themeImage.gameObject.SetActive(false);
            string iconName = rewardEntry.conversionAttribute.conversionKey.ToString();

            ConversionKey key = rewardEntry.conversionAttribute.conversionKey;
            if (key == ConversionKey.AntiMiss || key == ConversionKey.AutoPerfect)
            {
                int? triggers;
                CurrencyHelper.ParseTypeString(rewardEntry.conversionAttribute.ToString(), out key, out triggers);
                iconName += "-" + triggers;
            }

            Sprite s = GlobalManager.instance.GetSpriteManager().GetSprite("conversion_" + iconName);
            if (s != null)
            {
                this.itemImage.sprite = s;
            }

            itemName = CurrencyHelper.GetDisplayName(rewardEntry.conversionAttribute);
        }
        this.amountText.text = "x" + rewardEntry.value.ToString();

    }

    public void Disable()
    {
        this.disableImage.gameObject.SetActive(true);
    }
}
