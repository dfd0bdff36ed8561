/*
 * Fills the pre-game dialog's detail panel for the PreGameItem most recently passed to SetItem.
 * Skins get a tab-indented, multi-line product description and a list of ability rows rebuilt from
 * a template. Other items get a single centred description line and a currency sprite. Price,
 * permanent mark and use suggestion are copied from the item on every call. The item is remembered
 * so Update can add a skin texture that arrives late, and so selecting the same item again does
 * not restart its animation.
 */
using UnityEngine;

public class PreGameDialogDescription : MonoBehaviour {

    public GameObject itemInfoRoot;
    public GameObject trophyInfoRoot;

    public UILabel name;
    public CurrencySprite currencySprite;
    public GameObject currencySpriteAnimate;

    public GameObject permanentInfo;
    public PriceWidget priceWidget;
    public UILabel itemUseSuggestion;

    public UILabel descriptionLabel;
    public UILabel permanentItemLabel;

	public UITexture skinIcon;
    public GameObject skinIconFrame;

    public TrophyWidget trophyWidget;
    public GameObject trophyAnimate;
    public UILabel trophyName;

    public Transform abilityRoot;
	public GameObject abilityItem;
	public UILabel abilityTitle;
	public UITable abilityTable;

    public PreGameItem lastSetPreGameItem { get; private set; }
    public TrophyType lastSetTrophyType { get; private set; }

    void Awake()
    {
        SetTrophy(TrophyType.Clear);

        permanentItemLabel.text = Locale.Strings.PreGameDialog_PermanentItem;
    }

    public void SetItem(PreGameItem preGameItem)
    {
        // Read before the panel is activated. False means the panel was hidden until this call,
        // which later forces the currency sprite's tweens to restart.
        bool showedBefore = itemInfoRoot.activeSelf;
        itemInfoRoot.SetActive(true);
        trophyInfoRoot.SetActive(false);
        
        name.text = preGameItem.OriginalConversion.Output.GetDisplayName(false, false);

        if(preGameItem.IsSkin)
        {
			abilityRoot.gameObject.SetActive(true);
			// GetComponentInChildren checks the root object itself first, so this is abilityRoot's
			// own transform. Enumerating a Transform yields its direct children, which are the
			// ability rows left from the previous selection.
			Transform children = abilityRoot.gameObject.GetComponentInChildren<Transform>();
			foreach(Transform child in children)
			{
				// The template row is kept so it can be cloned below.
				if(child.gameObject != abilityItem)
				{
					// Destruction waits until the end of the frame, so the row is also deactivated
					// to hide it immediately.
					DestroyObject(child.gameObject);
					child.gameObject.SetActive(false);
				}
			}

			// DESCRIPTION
            descriptionLabel.text = "\t" + ProductsTable.Instance.GetDescription(preGameItem.productIcon.ProductId);
            descriptionLabel.pivot = UIWidget.Pivot.TopLeft;
            descriptionLabel.maxLineCount = 10;

			// ABILITIES
			PreGameItemMeta[] abilities = ProductsTable.Instance.GetSkinAbilities(preGameItem.productIcon.ProductId);
			abilityTitle.gameObject.SetActive(false);
			foreach(PreGameItemMeta meta in abilities)
			{
				// Only an explicit count of zero or less is skipped. A null count still makes a
				// row with empty amount text, because null plus "" gives "", while a count of 3
				// shows "3".
				if (meta.triggers.HasValue && meta.triggers <= 0)
					continue;


				GameObject abilityInstance = Instantiate(abilityItem);
				abilityInstance.SetActive(true);

				ProductSkinAbilityControl control = abilityInstance.GetComponent<ProductSkinAbilityControl>();
				control.amount.text = meta.triggers + "";				
				abilityInstance.transform.SetParent(abilityRoot, false);

				string spriteName = meta.itemType.GetSpriteName();
				control.icon.spriteName = spriteName;
				
				// The ability heading appears only once at least one row has been created.
				abilityTitle.gameObject.SetActive(true);
			}

			abilityTable.Reposition();
		}
        else
        {
			abilityTitle.gameObject.SetActive(false);
			abilityRoot.gameObject.SetActive(false);
            descriptionLabel.pivot = UIWidget.Pivot.Center;
            descriptionLabel.maxLineCount = 1;
            descriptionLabel.text = preGameItem.OriginalConversion.Output.GetDescription();
        }

        // These notes are appended in both layouts, after the base description.
        if (preGameItem.OriginalConversion.Output.IsTriggerableCurrency)
            descriptionLabel.text += "\n" + Locale.Strings.Item_TriggersAdditionalInfo;

        if (preGameItem.OriginalConversion.Output.IsEffector)
        {
            // Effector outputs get the permanent hint only when their current amount is zero or
            // more; a negative amount leaves it out.
            if (preGameItem.OriginalConversion.OutputCurrentAmount >= 0)
                descriptionLabel.text += "\n" + Locale.Strings.Item_PermanentSuggestion;
        }

        if(preGameItem.IsSkin)
        {
			// The texture can still be null if the product icon has not loaded yet; Update copies
			// it in later.
			skinIcon.mainTexture = preGameItem.productIcon.Icon.mainTexture;

            currencySprite.gameObject.SetActive(false);
            skinIcon.enabled = true;
            skinIconFrame.SetActive(true);
        }
        else
        {
            currencySprite.gameObject.SetActive(true);
            skinIcon.enabled = false;
            skinIconFrame.SetActive(false);

            currencySprite.Set(preGameItem.OriginalConversion.Output);

            // Tweens restart only when the panel was just shown or a different item is picked, so
            // tapping the same item again leaves the running animation alone.
            if(!showedBefore || lastSetPreGameItem != preGameItem)
                UIHelper.ResetTweens(currencySpriteAnimate);
        }

        priceWidget.sprite.enabled = preGameItem.priceWidget.sprite.enabled;
        priceWidget.sprite.spriteName = preGameItem.priceWidget.sprite.spriteName;
        priceWidget.sprite.MakePixelPerfect();
        priceWidget.valueLabel.text = preGameItem.priceWidget.valueLabel.text;

        permanentInfo.gameObject.SetActive(preGameItem.IsPermanentItem && !preGameItem.IsSkin);

        // The checks run in this order: a toggled-on item always gets the On text, then owned or
        // unlocked items, then permanent items not yet bought, then regular paid items.
        if (preGameItem.ToggledOn)
        {
            itemUseSuggestion.text = Locale.Strings.PreGameDialog_ItemSuggestion_On;
        }            
        else if (preGameItem.IsFreeToUse)
        {
            itemUseSuggestion.text = Locale.Strings.PreGameDialog_ItemSuggestion_Owned_Off;
        }
        else if (preGameItem.IsPermanentItem)
        {
            itemUseSuggestion.text = Locale.Strings.PreGameDialog_ItemSuggestion_NotOwned_Permanent_Off;
        }
        else
        {
            itemUseSuggestion.text = Locale.Strings.PreGameDialog_ItemSuggestion_NotOwned_Regular_Off;
        }

        lastSetPreGameItem = preGameItem;
    }

    void SetTrophy(TrophyType trophyType)
    {
    }

    void Update()
    {
        // Polls every frame until the selected skin's texture exists and then copies it once;
        // after that mainTexture is no longer null, so the condition stops matching.
        if (lastSetPreGameItem != null && lastSetPreGameItem.IsSkin && skinIcon.enabled && skinIcon.mainTexture == null && lastSetPreGameItem.productIcon.Icon.mainTexture != null)
        {
            skinIcon.mainTexture = lastSetPreGameItem.productIcon.Icon.mainTexture;
        }
    }

    void TrophyCall_Clear()
    {
        SetTrophy(TrophyType.Clear);
    }
    void TrophyCall_AllCombo()
    {
        SetTrophy(TrophyType.AllCombo);
    }
    void TrophyCall_AllPerfectOrThapster()
    {
        SetTrophy(TrophyType.AllPerfectOrThapster);
    }
}
