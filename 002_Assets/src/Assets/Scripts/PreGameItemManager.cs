/*
 * Builds and tracks the pre-game selection row of consumable items and the row of skin themes, and
 * keeps the on-screen totals and effect indicators in step with what is toggled. InitPreGameItem
 * is called once with the dialog; it creates one PreGameItem_New tile per usable conversion or
 * skin through the two AddPreGameItem overloads and parents them under their rows. Each tile calls
 * back into OnItemCheck whenever it flips, which updates the anti-miss and auto-perfect sums, the
 * effect images and the game speed shared with the dialog. GenerateEnabledItemArray later turns
 * the toggled tiles into the metadata used at game start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
 
public class PreGameItemManager : MonoBehaviour
{
	public AudioClip sfx_check;
	public AudioClip sfx_uncheck;
	
	public UnityEngine.UI.Text AntiMissSumLabel;
	public UnityEngine.UI.Text AutoPerfectSumLabel;
	
    public PreGameItem_New PreGameItem_New_Prefab;
    public PreGameItem_New PreGameTheme_New_Prefab;

    public GameObject itemsRow;
    public GameObject themeRow;

	public GameObject itemsShop;
	public GameObject themeShop;
	
    /// <summary>
    /// Tiles created by this manager; AddPreGameItem appends to them and InitPreGameItem parents
    /// their transforms under itemsRow and themeRow.
    /// </summary>
    private List<PreGameItem_New> items = new List<PreGameItem_New>();
    private List<PreGameItem_New> themes = new List<PreGameItem_New>();
	
    /// <summary>
    /// Running totals changed by plus or minus the trigger count on every check and uncheck, so
    /// they stay correct only if each check is matched by one uncheck.
    /// </summary>
    private int AntiMissSum;
    private int AutoPerfectSum;
    public GameObject mirrorEffectorImage;
    public GameObject suddenEffectorImage;
    public GameObject hiddenEffectorImage;
    public GameObject speedEffectorImage;
    
    public UnityEngine.UI.Slider gameSpeedSlider;
    public UnityEngine.UI.Text gameSpeedText;
    public GameObject gameSpeedEffector;
    public UnityEngine.UI.Text gameSpeedEffectorText;

    /// <summary>
    /// Dialog speed saved when a speed item is checked, restored when it is unchecked while
    /// clickFromItem is still set.
    /// </summary>
    float backupSpeed;
    
    PreGameDialog_New pregameDialog;
    bool clickFromItem = false;

    /// <summary>
    /// Returns 0 rather than throwing if the list is null.
    /// </summary>
    public int ItemsAmount()
    {
        return items == null ? 0 : items.Count;
    }

    public int ThemeAmount()
    {
        return themes == null ? 0 : themes.Count;
    }

	// Use this for initialization
	void Start ()
	{
	}
	
    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// The dialog must be passed here before any speed item is toggled, since OnItemCheck reads and
    /// writes its Speed.
    /// </summary>
    public void InitPreGameItem(PreGameDialog_New dialog)
    {
        pregameDialog = dialog;
        List<Conversion> items = ConversionsTable.Instance.GetAllPreGameItemConversions(false);
        for (int i = 0; i < items.Count; ++i)
        {
            AddPreGameItem(items[i]);
        }
        // Names come from GetStringForSorting, so descending order groups tiles by output type,
        // then input type, then the permanent flag, then the trigger count.
        this.items = this.items.OrderByDescending(go => go.name).ToList();
        foreach (PreGameItem_New i in this.items)
        {
            i.transform.SetParent(itemsRow.transform, false);
        }
        // A sponsored level shows only its sponsor skin; if that product cannot be found, the
        // favourite skins are used instead.
        string sponsorSkinID = AppRegionMeta.Active.GetSponsor(TheGame.LevelId).ThemeId;
        List<DdbItem> skinList = new List<DdbItem>();
        if (!string.IsNullOrEmpty(sponsorSkinID))
        {
            skinList = new List<DdbItem> { ProductsTable.Instance.GetProduct(sponsorSkinID) };
        }
        int exp = AccountPortal.CurrentAccountExp;
        int currentUserLevel = ExpCalculator.GetCurrentLevel(exp);
        if (skinList.Count == 0 || skinList[0] == null)
        {
            skinList = ProductsTable.Instance.GetFavoriteSkin();
            // For a player below level 2, the last selected theme is marked as a favourite once,
            // and a saved flag keeps this from happening again.
            if (currentUserLevel < 2 && !string.IsNullOrEmpty(UserTheme.LastSelectedTheme) && !PlayerPrefSettings.WrapGetBool("autoSetThemeFirstTime", false))
            {
                PlayerPrefSettings.WrapSetBool("Skin_Fav_" + UserTheme.LastSelectedTheme, true);
                PlayerPrefSettings.WrapSetBool("autoSetThemeFirstTime", true);
                skinList = ProductsTable.Instance.GetFavoriteSkin();
            }
            for (int i = 0; i < skinList.Count; i++)
            {
                // VIP-only skins are left out while VIP is inactive, and skins above the player's
                // level are left out too.
                bool isVIPThemeLock = !VIPManagerInstance.Instance.IsActive() && ProductsTable.Instance.IsFreeSkinForVIPOnly(skinList[i].GetHashKey());
                if (isVIPThemeLock) continue;

                bool isLocked = ProductsTable.Instance.GetMinimumLevelRequired(skinList[i].GetHashKey()) > AccountPortal.CurrentAccountLevel;
				if(isLocked){
					continue;
				}
				AddPreGameItem(skinList[i]);
			}
}
else
{
    // The sponsor skin is added with no VIP or level check.
    AddPreGameItem(skinList[0]);
}
	foreach (PreGameItem_New i in themes)
	{
	    i.transform.SetParent(themeRow.transform, false);
	}
	// Detaching and reattaching each shop button makes it the last child of its row, so it appears
	// after the newly added tiles.
	itemsShop.transform.SetParent(null, false);
	itemsShop.transform.SetParent(itemsRow.transform, false);
	themeShop.transform.SetParent(null, false);
	themeShop.transform.SetParent(themeRow.transform, false);
}

/// <summary>
/// Items are scanned before themes. A tile is dropped when an earlier toggled tile gave the same
/// pair of itemType and triggers, so the first such tile wins.
/// </summary>
public PreGameItemMeta[] GenerateEnabledItemArray()
{
	// First we generate one conversion for each object.
	List<PreGameItemMeta> itemConversions = new List<PreGameItemMeta>();
	List<KeyValuePair<ConversionKey, int?>> itemConversionTypes = new List<KeyValuePair<ConversionKey, int?>>();
	foreach (var item in items)
	{
		if (item.ToggledOn)
		{
			var itemConversion = item.GeneratePreGameItemMeta();
			var itemType = new KeyValuePair<ConversionKey, int?>(itemConversion.itemType, itemConversion.triggers);
			if (itemConversionTypes.Contains(itemType))
			{
				continue;
			}
			itemConversions.Add(itemConversion);
			itemConversionTypes.Add(itemType);
		}
	}
	foreach (var theme in themes)
	{
		if (theme.ToggledOn)
		{
			var themeConversion = theme.GeneratePreGameItemMeta();
			var themeType = new KeyValuePair<ConversionKey, int?>(themeConversion.itemType, themeConversion.triggers);
			if (itemConversionTypes.Contains(themeType))
			{
				continue;
			}
			itemConversions.Add(themeConversion);
			itemConversionTypes.Add(themeType);
		}
	}
	return itemConversions.ToArray();
}

/// <summary>
/// Permanent conversions are shown only when their current amount is negative, and consumable ones
/// only when it is positive. A conversion with the same output as an existing tile re-runs Setup on
/// that tile instead of adding a new one. For consumables, this happens only when that tile is free
/// to use and has the same trigger count.
/// </summary>
private void AddPreGameItem(Conversion conversion)
{
	if (!conversion.IsValid)
	{
		return;
	}
	if (conversion.IsPermanent && conversion.OutputCurrentAmount >= 0)
	{
		return;
	}
	if (!conversion.IsPermanent && conversion.OutputCurrentAmount <= 0)
	{
		return;
	}
	foreach (var item in items)
	{
		var sameConversion = item.OriginalConversion;
		if (sameConversion.Output.Equals(conversion.Output))
		{
			if (!conversion.IsPermanent)
			{
				if (!item.IsFreeToUse)
				{
					continue;
				}
				if (item.OriginalConversion.Output.triggers != conversion.Output.triggers)
				{
					continue;
				}
			}
			item.Setup(ref conversion);
			return;
		}
	}
	// No matching tile was found, so a new one is created from the prefab.
	PreGameItem_New pregameitem = PreGameItem_New_Prefab;
	pregameitem = GameObject.Instantiate(pregameitem) as PreGameItem_New;
	pregameitem.Setup(ref conversion);
	pregameitem.preGameItemManager = this;
	pregameitem.name = GetStringForSorting(pregameitem);
	// The sprite is looked up by the output's string form; if none is found, the prefab's image
	// stays.
	Sprite s = GlobalManager.instance.GetSpriteManager().GetSprite("conversion_" + conversion.Output.ToString());
	if (s != null)
	{
		pregameitem.itemImage.GetComponent<UnityEngine.UI.Image>().sprite = s;
	}

    switch (conversion.Output.conversionKey)
    {
        case ConversionKey.AntiMiss:
            // Anti-miss and auto-perfect tiles show the text after the first dash in the output
            // string as their count.
            pregameitem.itemNumText.text = conversion.Output.ToString().Split('-')[1];
            break;
        case ConversionKey.AutoPerfect:
            pregameitem.itemNumText.text = conversion.Output.ToString().Split('-')[1];
            break;
    }
	
	items.Add(pregameitem);
}

/// <summary>
/// Only products of type Skin are added, and a skin already in themes is not added twice.
/// </summary>
private void AddPreGameItem(DdbItem skin)
{
	if (skin.GetAttribute("ProductType") != "Skin")
	{
		return;
	}

	foreach (var item in themes)
	{
		if (skin.GetHashKey().Equals(item.skinID))
		{
			return;
		}
	}
					
	// The manager is assigned before Setup because Setup may toggle the skin on, and the toggle
	// reports to this manager.
	PreGameItem_New pregameitem = PreGameTheme_New_Prefab;
    pregameitem = GameObject.Instantiate(pregameitem) as PreGameItem_New;
    pregameitem.preGameItemManager = this;
	
	pregameitem.Setup(skin);
    pregameitem.name = skin.GetAttribute("Name");
	
    if (pregameitem.ToggledOn)
	{
        pregameitem.name = "0000" + pregameitem.name;
    }
	
    themes.Add(pregameitem);
}

/// <summary>
/// Each part is padded to two digits. For example, output key 3, input key 1, permanent, with 5
/// triggers gives "03010105"; with no triggers the last part is "00".
/// </summary>
private string GetStringForSorting(PreGameItem_New item)
{
    string result = string.Empty;
    var conversion = item.OriginalConversion;
    result += ((int)conversion.Output.conversionKey).ToString("00");
    result += ((int)conversion.Input.conversionKey).ToString("00");
    result += (conversion.IsPermanent ? 1 : 0).ToString("00");
    result += conversion.Output.triggers == null ? "00" :conversion.Output.triggers.Value.ToString("00");
    return result;
}

/// <summary>
/// Called by a tile each time it flips, with check set to the new state.
/// </summary>
internal void OnItemCheck(PreGameItem_New item, bool check)
{
    Conversion conversion = item.OriginalConversion;

    if (conversion.Output.IsSpeedMultiplier)
    {
        float multiplier;
        CurrencyHelper.ParseSpeedMultiplier(item.OriginalConversion.Output.conversionKey, out multiplier);

        if (check)
        {
            // Records that the speed came from an item, so a later uncheck restores the saved
            // speed instead of reading the slider.
            clickFromItem = true;

            backupSpeed = pregameDialog.Speed;
            pregameDialog.Speed = multiplier;

            gameSpeedSlider.transform.gameObject.SetActive(false);

            // A 0.5 multiplier puts the slider at 0, and any other multiplier puts it at its
            // maximum.
            gameSpeedSlider.value = multiplier == 0.5f ? 0f : gameSpeedSlider.maxValue;
            gameSpeedSlider.transform.gameObject.SetActive(true);
        }
	else if (clickFromItem)
        {
            pregameDialog.Speed = backupSpeed;
            // Maps speed back to the slider position, for example a saved 1.5 gives 1.5 / 0.5 - 2
            // = 1.
            gameSpeedSlider.value = pregameDialog.Speed / 0.5f - 2;
	}
        else
        {
            // The inverse mapping: slider value 0 gives (0 + 2) * 0.5 = 1.0 and value 2 gives 2.0.
            pregameDialog.Speed = (gameSpeedSlider.value + 2) * 0.5f;
        }

        gameSpeedEffector.gameObject.SetActive(check);

        gameSpeedText.text = "X" + pregameDialog.Speed.ToString();
        gameSpeedEffectorText.text = "X" + pregameDialog.Speed.ToString();
    }

    //Code merchandise/gear
    if (item.IsSkin)
    {
        //Code anti miss skin
        var skinAntiMiss = ProductsTable.Instance.GetSkinAbility(item.skinID, ConversionKey.AntiMiss);
        // Skin abilities add to the same totals as the consumable items, counted by the ability's
        // trigger value.
        if (skinAntiMiss != null)
        {
            AntiMissSum += skinAntiMiss.Value.triggers.Value * (check ? 1 : -1);

            AntiMissSumLabel.text = AntiMissSum.ToString();
        }
        //Code auto perfect skin
        var skinAutoPerfect = ProductsTable.Instance.GetSkinAbility(item.skinID, ConversionKey.AutoPerfect);
        if (skinAutoPerfect != null)
        {
            AutoPerfectSum += skinAutoPerfect.Value.triggers.Value * (check ? 1 : -1);

            AutoPerfectSumLabel.text = AutoPerfectSum.ToString();
        }
    }
    else
    {
        //Code anti miss
        switch (item.itemType)
        {
            case ConversionKey.AntiMiss:
                AntiMissSum += (int)item.OriginalConversion.Output.triggers.Value * (check ? 1 : -1);

                AntiMissSumLabel.text = AntiMissSum.ToString();
                break;
            //Code auto perfect
            case ConversionKey.AutoPerfect:
                AutoPerfectSum += (int)item.OriginalConversion.Output.triggers.Value * (check ? 1 : -1);
                AutoPerfectSumLabel.text = AutoPerfectSum.ToString();
                break;
            //Code mirror
            case ConversionKey.Mirror:
                mirrorEffectorImage.SetActive(check);
                break;
            //Code sudden
            case ConversionKey.Sudden:
                suddenEffectorImage.SetActive(check);
                break;
            //Code hidden
            case ConversionKey.Hidden:
                hiddenEffectorImage.SetActive(check);
                break;
            //Code speed
            case ConversionKey.SpeedX4o5:
            case ConversionKey.SpeedX5:
            case ConversionKey.SpeedX0o5:
                speedEffectorImage.SetActive(check);
                break;
        }
    }
}

/// <summary>
/// Clears clickFromItem first, so the uncheck caused by Click takes its speed from the slider, not
/// from backupSpeed.
/// </summary>
public void unToggleSpeedItem()
{
    foreach (var item in items)
    {
        if (item.ToggledOn)
        {
            if (item.itemType == ConversionKey.SpeedX0o5 || item.itemType == ConversionKey.SpeedX4o5 || item.itemType == ConversionKey.SpeedX5)
            {
                clickFromItem = false;
                item.Click();
            }
        }
    }
}

}
