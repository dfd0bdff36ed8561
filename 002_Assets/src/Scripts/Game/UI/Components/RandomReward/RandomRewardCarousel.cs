/*
 * Shows a random reward result as a 3D wheel of items that spins and stops on the won entry, then
 * shows the won item's panel and the respin and done buttons. Set rebuilds the items and labels
 * from a RandomRewardSet and starts the spin; Update turns the wheel from a decaying energy value
 * until it nearly reaches zero. Respin and Closed each fire once, when the carousel destroys
 * itself; respin first checks the next spin's cost and may open the shop instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomRewardCarousel : MonoBehaviour
{
    /// <summary>
    /// Energy at spin start; each unit is one full 360-degree turn before the rest angle, so 3
    /// gives three turns.
    /// </summary>
    const float startEnergy = 3f;

    public event Action<RandomRewardCarousel> Respin;
    public event Action<RandomRewardCarousel> Closed;

    private float energy;
    /// <summary>
    /// Index of the entry with get set; the wheel's rest angle is derived from it.
    /// </summary>
    private int targetItemIndex;
    private RandomRewardSet currentRewardSet;

    public GameObject root3D;
    public GameObject rotationRoot;
    public RandomRewardCarouselItem itemPrefab;

    public GameObject respinButton;
    public PriceWidget respinPriceWidget;
    public CurrencyWidget respinCurrencyWidget;

    public GameObject doneButton;

    public UITweener respinButtonTween;
    public UITweener doneButtonTween;

    //radius in Unity unit
    private float radius = 300;

    private List<RandomRewardCarouselItem> items;
    private bool spinStart = false;
    private bool spinSuccess = false;

    public GameObject getItemRoot;
    public CurrencySprite getItemCurrency;
    public UILabel getItemAmount;
    public UILabel getItemName;
    public UILabel getItemDescription;

    public AudioClip sfx_respin;
    public AudioClip sfx_spinning;

    private void Awake()
    {
        getItemRoot.SetActive(false);

        // Buttons start at zero scale with their tweens off, so they stay hidden until ShowBottons
        // enables the tweens.
        respinButtonTween.enabled = false;
        doneButtonTween.enabled = false;

        respinButtonTween.gameObject.transform.localScale = new Vector3(0f, 0f, 1f);
        doneButtonTween.gameObject.transform.localScale = new Vector3(0f, 0f, 1f);
    }

    private void ButtonRespin()
    {
        if (currentRewardSet.NextSpin == null)
        {
            return;
        }

        int currentVal = CurrencyHelper.GetCurrentAmount(currentRewardSet.NextSpin.Value.currency);
        if (currentVal < currentRewardSet.NextSpin.Value.value)
        {
            // When funds are short, the carousel is hidden rather than destroyed, and it reappears
            // with a refreshed balance once the shop dialog calls back.
            gameObject.SetActive(false);
            EasyShopDialog.Show(currentRewardSet.NextSpin.Value.currency, () =>
            {
                gameObject.SetActive(true);
                respinCurrencyWidget.SyncCurrentValue();
            });
        }
        else
        {
            // Destroy takes effect at the end of the frame, so handlers still see a live object;
            // clearing the event afterwards makes it fire only once.
            Destroy(gameObject);
            if (Respin != null) Respin(this);
            Respin = null;
        }
    }

    private void ButtonClose()
    {
        Destroy(gameObject);
        if (Closed != null) Closed(this);
        Closed = null;
    }

    public static RandomRewardCarousel Show(RandomRewardSet randomRewardResult)
    {
        var dialog = GlobalManager.instance.CreateRandomRewardDialog();
        dialog.Set(randomRewardResult);
        return dialog;
    }

    public void Set(RandomRewardSet randomRewardResult, bool spin = true)
    {
        if (randomRewardResult == null)
        {
            return;
        }

        //delete previous entries
        if (items != null)
        {
            // Old items are destroyed so each Set builds a fresh wheel from the new set.
            foreach (RandomRewardCarouselItem item in items)
            {
                UnityEngine.Object.Destroy(item.gameObject);
            }
            items.Clear();
            items = null;
        }

        GlobalManager.PlaySFX(sfx_respin);

        currentRewardSet = randomRewardResult;
        items = new List<RandomRewardCarouselItem>();

        float mainRotationAngle = RootRotationAngle;

        //create prefabs based on new entries
        for (int i = 0; i < randomRewardResult.Entries.Length; i++)
        {
            var item = Instantiate(itemPrefab);
            item.transform.parent = rotationRoot.transform;
            item.transform.localScale = Vector3.one;

            // Items sit evenly on a circle of radius 300 around rotationRoot; with 8 items they
            // are 45 degrees apart.
            float itemAngle = i * (2 * Mathf.PI / ItemsCount);
            item.transform.localPosition = new Vector3(Mathf.Cos(itemAngle), 0, Mathf.Sin(itemAngle)) * radius;
            item.Set(randomRewardResult.Entries[i]);

            // If several entries have get set, the last one wins; if none does, targetItemIndex
            // keeps its previous value.
            if (randomRewardResult.Entries[i].get)
            {
                targetItemIndex = i;
            }

            items.Add(item);
        }

        if (currentRewardSet.NextSpin != null)
        {
            respinPriceWidget.Setup(currentRewardSet.NextSpin.Value.currency, currentRewardSet.NextSpin.Value.value);
            respinCurrencyWidget.Set(currentRewardSet.NextSpin.Value.currency, null);
        }
        else
        {
            //respin is unavailable, place done button at center
            respinButton.SetActive(false);

            doneButton.transform.localPosition = Vector3.zero;
            doneButton.transform.localScale = Vector3.one;
        }

        if (currentRewardSet.ReceivedItem != null)
        {
            getItemCurrency.Set(currentRewardSet.ReceivedItem.Value.conversionAttribute);

            // Negative values reach analytics as 0; the amount label still shows the raw value.
            long additionalConversionValue = 0;
            if (currentRewardSet.ReceivedItem.Value.value > 0)
            {
                additionalConversionValue = currentRewardSet.ReceivedItem.Value.value;
            }

            if (currentRewardSet.ReceivedItem.Value.conversionAttribute.conversionKey == ConversionKey.VIP)
            {
                getItemAmount.text = "+" + VIPHelper.ToVIPTimeString(currentRewardSet.ReceivedItem.Value.value);
            }
            else
            {
                getItemAmount.text = "x" + currentRewardSet.ReceivedItem.Value.value.ToString();
            }

            var convKey = currentRewardSet.ReceivedItem.Value.conversionAttribute.conversionKey;
            var convProductId = currentRewardSet.ReceivedItem.Value.conversionAttribute.productId;

            //+ Get Item Name.
            if (convKey == ConversionKey.ThapCoin)
            {
                getItemName.text = Locale.Strings.shopHeader_tc;

                // Analytics.
                MeldaniaAnalyticsTagManager.TrackEventSongRewardCoin(additionalConversionValue);
            }
            else if (convKey == ConversionKey.ThapPoint)
            {
                getItemName.text = Locale.Strings.shopHeader_tp;

                // Analytics.
                MeldaniaAnalyticsTagManager.TrackEventSongRewardGem(additionalConversionValue);
            }
            else if (convKey == ConversionKey.TmTicket)
            {
                var ca = ConversionAttribute.From(convKey);
                getItemName.text = ca.DisplayName;
            }
            else if (convKey == ConversionKey.Theme)
            {
                var ca = ConversionAttribute.From(convKey);
                getItemName.text = ca.DisplayName;
            }
            else if (convKey == ConversionKey.TF)
            {
                // Analytics.
                MeldaniaAnalyticsTagManager.TrackEventSongRewardThemeFragment(
                    ProductsTable.Instance.GetDisplayName(convProductId), additionalConversionValue);

                // Get Product name.
                var ca = ConversionAttribute.From(convKey, productId: convProductId);
                getItemName.text = ca.DisplayName;
            }

            getItemDescription.text = currentRewardSet.ReceivedItem.Value.conversionAttribute.Description;
        }

        // Random.Range with ints excludes its maximum, so the starting energy is 1 to count-1 item
        // steps; with 8 items it is 0.125 to 0.875, offsetting the start pose by 1 to 7 items.
        energy = 1.0f / ItemsCount * UnityEngine.Random.Range(1, ItemsCount);

        // Applied once immediately so the wheel is posed before the delayed spin begins.
        UpdateSpin();
        if (spin)
        {
            Spin();
        }
    }

    bool HasSufficientResourceToRespin
    {
        // Requires NextSpin to be non-null, since reading Value on a null Nullable throws.
        get
        {
            int currentAmount = CurrencyHelper.GetCurrentAmount(currentRewardSet.NextSpin.Value.currency);
            return currentAmount >= currentRewardSet.NextSpin.Value.value;
        }
    }

    int ItemsCount { get { return currentRewardSet.Count; } }
    /// <summary>
    /// 1170 is three turns plus 90 degrees, so at energy 0 the angle depends only on the target.
    /// With 8 items and target 2, the rest angle is 1260; at energy 3 it is 180, so the spin covers
    /// 1080 degrees.
    /// </summary>
    float RootRotationAngle { get { return 1170f - energy * 360f + targetItemIndex * (360 / (float)ItemsCount); } }

    void Spin()
    {
        // Invoke finds DoSpin by name after one second, so renaming that method stops the spin
        // without a compile error; the same applies to ShowGetItem below.
        Invoke("DoSpin", 1f);
    }

    void DoSpin()
    {
        GlobalManager.PlaySFX(sfx_spinning);
        spinStart = true;
        energy = startEnergy;
    }

    void Update()
    {
        if (currentRewardSet != null && items != null)
        {
            if (spinStart)
            {
                UpdateSpin();
            }
        }

        if (spinStart && !spinSuccess)
        {
            // spinSuccess makes ShowGetItem scheduled only once, 0.6 seconds after energy drops to
            // 0.01 or below.
            if (energy <= 0.01f)
            {
                spinSuccess = true;
                Invoke("ShowGetItem", 0.6f);
            }
        }
    }

    void ShowGetItem()
    {
        if (currentRewardSet.ReceivedItem != null)
        {
            getItemRoot.SetActive(true);
            root3D.SetActive(false);
        }
        else
        {
            ShowBottons();
        }
    }

    void UpdateSpin()
    {
        // slowing down when close to target or fast-spinning reaching target
        energy -= Mathf.Min(energy * 2, 1.5f) * Time.deltaTime;
        // Above 0.75, energy falls a steady 1.5 per second; below that it shrinks exponentially at
        // rate 2. Starting from 3, it takes 1.5 seconds to reach 0.75 and roughly 2.2 more to
        // reach 0.01.
        float mainRotationAngle = RootRotationAngle;
        rotationRoot.transform.localRotation = Quaternion.AngleAxis(mainRotationAngle, Vector3.up);

        for (int i = 0; i < ItemsCount; i++)
        {
            // Counter-rotates each item by the root's yaw, so items keep a fixed orientation while
            // the wheel turns.
            items[i].transform.localRotation = Quaternion.Euler(90, -mainRotationAngle, 0);
        }
    }

    void SkipCall()
    {
        // Zero energy makes the next Update end the spin and schedule ShowGetItem.
        energy = 0f;
    }

    void AcceptCall()
    {
        // Returns from the won item panel to the wheel, then brings in the buttons.
        getItemRoot.SetActive(false);
        root3D.SetActive(true);
        ShowBottons();
    }

    void ShowBottons()
    {
        respinButtonTween.enabled = true;
        doneButtonTween.enabled = true;
    }
}
