/*
 * Builds and animates the reward carousel. RandomRewardCarousel_New.Set replaces the item views
 * with one RandomRewardCarouselItem_New per entry of the reward set and restarts a 2.5 second
 * timer. Update moves the highlight across the items, slowing down until it lands on the received
 * entry. ShowResult then greys out the rest and shows the received item, the respin price if a
 * next spin exists, and the done button. The buttons turn player input into the Respin and Closed
 * events that the owner listens to.
 */
using System;
using System.Collections.Generic;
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

    /// <summary>
    /// Chooses one of three looks by conversion key: Theme shows the product icon with no frame, TF
    /// shows the product icon inside a rarity frame, and any other key shows a currency sprite;
    /// every look ends with an amount text such as x3.
    /// </summary>
    public void Set(RandomRewardEntry rewardEntry, int pos)
    {
        frameImage.gameObject.SetActive(false);
        disableImage.gameObject.SetActive(false);

        itemName = rewardEntry.conversionAttribute.ToString();

        if (rewardEntry.conversionAttribute.conversionKey == ConversionKey.Theme)
        {
            itemIsTheme = true;
            itemImage.gameObject.SetActive(false);
            this.themeImage.gameObject.GetComponent<ProductIconNewUI>().Set(rewardEntry.conversionAttribute.productId);
            itemName = ProductsTable.Instance.GetDisplayName(rewardEntry.conversionAttribute.productId);
        }
        else if (rewardEntry.conversionAttribute.conversionKey == ConversionKey.TF)
        {
            itemIsTheme = true;
            itemImage.gameObject.SetActive(false);

            string s = null;
            // Rarities 1 to 4 pick a frame sprite; any other value leaves s null, so the frame
            // keeps its current sprite but is still shown.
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

            this.themeImage.gameObject.GetComponent<ProductIconNewUI>().Set(rewardEntry.conversionAttribute.productId);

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
            // These two keys have one icon per trigger count: a type string with 3 triggers gives
            // the sprite name conversion_AntiMiss-3.
            if (key == ConversionKey.AntiMiss || key == ConversionKey.AutoPerfect)
            {
                int? triggers;
                CurrencyHelper.ParseTypeString(rewardEntry.conversionAttribute.ToString(), out key, out triggers);
                iconName += "-" + triggers;
            }

            // A missing sprite leaves the prefab's image in place.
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

// The reward spin after a song (uGUI): shows a spin's rewards, spins to the one received, then offers a paid respin
// or done. It stays open for a respin's result; Closed is sent when the player is done.
public class RandomRewardCarousel_New : MonoBehaviour
{
    const float SpinTime = 2.5f;

    public event Action<RandomRewardCarousel_New> Respin;
    public event Action<RandomRewardCarousel_New> Closed;

    public RandomRewardCarouselItem_New itemPrefab;
    public Transform itemsRoot;
    public Transform highlight;
    public GameObject respinButton;
    public Text respinPriceText;
    public GameObject doneButton;
    public GameObject getItemRoot;
    public Text getItemName;
    public Text getItemAmount;

    private RandomRewardSet currentRewardSet;
    private readonly List<RandomRewardCarouselItem_New> items = new List<RandomRewardCarouselItem_New>();
    /// <summary>
    /// Seconds of spin animation left; at 0 or below Update does nothing.
    /// </summary>
    private float spinLeft;

    public static RandomRewardCarousel_New Show(RandomRewardSet randomRewardResult)
    {
        var dialog = GlobalManager.instance.CreateRandomRewardDialog_New();
        dialog.Set(randomRewardResult);
        return dialog;
    }

    public void Set(RandomRewardSet randomRewardResult)
    {
        foreach (var item in items)
        {
            Destroy(item.gameObject);
        }
        items.Clear();

        currentRewardSet = randomRewardResult;
        for (int i = 0; i < randomRewardResult.Count; i++)
        {
            // Passing false places the item by its local layout under itemsRoot rather than
            // keeping its world position.
            var item = Instantiate(itemPrefab, itemsRoot, false);
            item.Set(randomRewardResult.Entries[i], i);
            items.Add(item);
        }

        respinButton.SetActive(false);
        doneButton.SetActive(false);
        getItemRoot.SetActive(false);
        // Restarting the timer makes a respin's new set run the animation again.
        spinLeft = SpinTime;
    }

    private void Update()
    {
        if (spinLeft <= 0)
        {
            return;
        }
        spinLeft -= Time.deltaTime;

        // The highlight runs over the items, slowing down, and stops on the one received.
        if (items.Count > 0)
        {
            // Steps fall with the square of the time left: 2.5 s gives 25 steps before the target,
            // 1 s gives 4, 0.5 s gives 1, and the final frame gives 0.
            int stepsLeft = spinLeft > 0 ? Mathf.CeilToInt(spinLeft * spinLeft * 4f) : 0;
            // A negative received index is treated as 0 for the animation only.
            int index = Mathf.Max(0, currentRewardSet.ReceivedItemEntryIndex) - stepsLeft;
            // The double modulo wraps negative indices: with 5 items, target 2 and 4 steps left,
            // index -2 maps to item 3.
            highlight.position = items[(index % items.Count + items.Count) % items.Count].transform.position;
        }

        if (spinLeft <= 0)
        {
            ShowResult();
        }
    }

    private void ShowResult()
    {
        for (int i = 0; i < items.Count; i++)
        {
            // Every item except the received one is dimmed; a negative received index dims all of
            // them.
            if (i != currentRewardSet.ReceivedItemEntryIndex)
            {
                items[i].Disable();
            }
        }

        var received = currentRewardSet.ReceivedItem;
        if (received != null)
        {
            getItemRoot.SetActive(true);
            getItemName.text = items[currentRewardSet.ReceivedItemEntryIndex].itemName;
            // VIP rewards show a duration text, other rewards a count.
            getItemAmount.text = received.Value.conversionAttribute.conversionKey == ConversionKey.VIP
                ? "+" + VIPHelper.ToVIPTimeString(received.Value.value)
                : "x" + received.Value.value;
        }

        var next = currentRewardSet.NextSpin;
        respinButton.SetActive(next != null);
        if (next != null)
        {
            respinPriceText.text = next.Value.value + " " + CurrencyHelper.GetDisplayName(next.Value.currency, true, next.Value.value > 1);
        }
        doneButton.SetActive(true);
    }

    // A respin is paid with the next spin's currency: without enough of it the shop opens.
    public void ButtonRespin()
    {
        // NextSpin has a value here because ShowResult shows the respin button only when it is
        // set.
        var next = currentRewardSet.NextSpin.Value;
        if (CurrencyHelper.GetCurrentAmount(next.currency) < next.value)
        {
            EasyShopDialog.Show(next.currency);
            return;
        }
        // Hiding the button stops a second respin while the request is pending; Set keeps it
        // hidden until the new spin ends.
        respinButton.SetActive(false);
        if (Respin != null)
        {
            Respin(this);
        }
    }

    public void ButtonClose()
    {
        // Unity destroys the object at the end of the frame, so the Closed handlers still run with
        // it intact.
        Destroy(gameObject);
        if (Closed != null)
        {
            Closed(this);
        }
    }
}
