/*
 * Draws a currency icon with an optional trigger count, or, for theme fragments, a product icon
 * inside a rarity frame. Each Set path switches between these two display modes so only one is
 * visible, records the currency and trigger, and marks the component as set. For the three buff
 * currencies, the trigger label is moved under a dedicated root that Awake places and tilts.
 */
using UnityEngine;

public class CurrencySprite : MonoBehaviour
{
    public UISprite refSprite; // will be changed.
    public UILabel refTrigger; // will be changed.
    public ProductIcon refProductIcon;
    public UISprite refProductFrame;

    public ConversionKey startCurrency;
    public int startTrigger;

    //AutoMarvelous
    public GameObject autoMarvelousTriggerRoot;
    public GameObject autoPerfectTriggerRoot;
    public GameObject antiMissTriggerRoot;

    /// <summary>
    /// True once any Set path has run; Awake checks it so a value assigned before Awake is not
    /// replaced by the inspector defaults.
    /// </summary>
    bool isset;

    public ConversionKey Currency { get; private set; }
    public int? Trigger { get; private set; }
    public int? Trigger2 { get; private set; }

    private void Awake()
    {
        // Copies the parent's layer so the icon is on the same layer as the UI it was placed in.
        if (transform.parent != null && gameObject.layer != transform.parent.gameObject.layer) {
            gameObject.layer = transform.parent.gameObject.layer;
        }

        // Fix pivot of buff triggers
        autoMarvelousTriggerRoot.transform.localPosition = new Vector3(36.8f, -10.9f, 0);
        autoPerfectTriggerRoot.transform.localPosition = new Vector3(36.8f, -10.9f, 0);
        antiMissTriggerRoot.transform.localPosition = new Vector3(36.8f, -10.9f, 0);
        autoMarvelousTriggerRoot.transform.localRotation = Quaternion.Euler(0, 0, 51.6f);
        autoPerfectTriggerRoot.transform.localRotation = Quaternion.Euler(0, 0, 51.6f);
        antiMissTriggerRoot.transform.localRotation = Quaternion.Euler(0, 0, 51.6f);

        if (!isset) {
            // A startTrigger of 0 or below means no trigger, so the label is left empty.
            int? trigger = startTrigger > 0 ? (int?)startTrigger : null;

            // None in the inspector falls back to ThapCoin, so an unconfigured sprite still shows
            // a currency.
            if (startCurrency == ConversionKey.None) {
                Set(ConversionKey.ThapCoin, trigger);
            } else {
                Set(startCurrency, trigger);
            }
        }
    }

    public void Set(ConversionAttribute conversionAttribute, int? packageIndex = null) {
        // Theme fragments (TF) take the product-icon path only when refProductIcon is assigned;
        // without it they go through the ordinary currency path like any other key.
        if (conversionAttribute.conversionKey == ConversionKey.TF && refProductIcon != null) {
            SetThemeFragment(conversionAttribute.productId);
        } else {
            Set(conversionAttribute.conversionKey, conversionAttribute.triggers == null ? null : (int?)conversionAttribute.triggers, packageIndex, conversionAttribute.triggers2 == null ? null : (int?)conversionAttribute.triggers2);
        }
    }

    public void SetThemeFragment(string themeProductId) {
        refSprite.gameObject.SetActive(false);
        refTrigger.gameObject.SetActive(false);

        if (refProductIcon != null) {
            refProductIcon.gameObject.SetActive(true);
            refProductIcon.Set(themeProductId);
        }

        if (refProductFrame != null) {
            refProductFrame.gameObject.SetActive(true);
            // The frame sprite follows rarity 1 to 4; any other value leaves the frame's previous
            // sprite name in place.
            switch (Theme.Get(themeProductId).Rarity) {
                case 1: refProductFrame.spriteName = "fragment_common_frame"; break;
                case 2: refProductFrame.spriteName = "fragment_uncommon_frame"; break;
                case 3: refProductFrame.spriteName = "fragment_rare_frame"; break;
                case 4: refProductFrame.spriteName = "fragment_legendary_frame"; break;
            }
        }

        this.isset = true;
    }

    public void Set(ConversionKey currency, int? trigger, int? packageIndex = null, int? trigger2 = null) {
        refSprite.gameObject.SetActive(true);
        refTrigger.gameObject.SetActive(true);

        if (refProductIcon != null) {
            refProductIcon.gameObject.SetActive(false);
        }

        if (refProductFrame != null) {
            refProductFrame.gameObject.SetActive(false);
        }

        Currency = currency;
        Trigger = trigger;
        Trigger2 = trigger2;

        // The atlas is chosen from the currency before SetupCurrencySprite assigns the sprite name
        // and resizes it.
        refSprite.ThapsterAtlasId = CurrencyHelper.GetAtlasId(currency);
        EasyShopHelper.SetupCurrencySprite(refSprite, currency, packageIndex, trigger, trigger2);

        Set(Trigger);
        this.isset = true;
    }

    void Set(int? trigger) {
        Trigger = trigger;

        // The count is shown only for currencies that CurrencyHelper treats as triggerable; for
        // other currencies, or for a null trigger, the label is cleared.
        if (trigger != null && CurrencyHelper.IsTriggerableCurrency(Currency)) {
            refTrigger.text = trigger.Value.ToString();
        } else {
            refTrigger.text = string.Empty;
        }

        GameObject buffRoot = null;
        if (Currency == ConversionKey.AutoMarvelous) {
            buffRoot = autoMarvelousTriggerRoot;
        } else if (Currency == ConversionKey.AutoPerfect) {
            buffRoot = autoPerfectTriggerRoot;
        } else if (Currency == ConversionKey.AntiMiss) {
            buffRoot = antiMissTriggerRoot;
        }

        if (buffRoot == null) {
            return;
        }

        // Reparenting under the buff root makes the label take on that root's position and tilt;
        // local z of -1 and identity rotation keep it just in front of the root and aligned with
        // it.
        refTrigger.transform.parent = buffRoot.transform;
        refTrigger.transform.localPosition = new Vector3(0, 0, -1);
        refTrigger.transform.localRotation = Quaternion.identity;
    }
}
