/*
 * Builds the pre-game item list under a UIGrid from booster and effector conversions plus theme
 * skins, and tracks which rows are toggled on. Set rebuilds the whole list in this order: Clear,
 * one row per acceptable conversion, then the level's sponsor skin or the eligible favourite
 * skins, a name sort, a duplicate pass, an optional default skin toggle, and finally ApplyFilter.
 * OnItemCheck reacts when a row is checked or unchecked. GenerateEnabledItemArray and
 * GetSelectedThemeProductId read the toggled rows back out, so they reflect the last Set and any
 * toggles made after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PreGameItemTable : MonoBehaviour
{
    public AudioClip sfx_check;
    public AudioClip sfx_uncheck;

    public PreGameDialog   parentDialog;
    public PreGameSpeedAdjuster       speedAdjuster;
    public UILabel         itemsTableHeader;
    public PreGameItem     pregameItem_prefab;
    public UIGrid          itemsTable;
    public PreGameDialogDescription    description;

    public UIDraggableCamera   draggableCamera;
    public GameObject          shopButton;
    /// <summary>
    /// Starts as Theme in Awake, is changed only by ApplyFilter, and is read by each
    /// PregameItemFilterWidget to choose its highlight.
    /// </summary>
    public PregameItemFilter   currentFilter { get; private set; }

    private List<PreGameItem> items = new List<PreGameItem>();

    public void ApplyFilter(PregameItemFilter filter)
    {
        this.currentFilter = filter;
        foreach (PreGameItem item in items)
        {
            // Visibility comes from the filter alone: skins show under Theme and every other row
            // under BoosterAndEffector, which replaces whatever active state Set left.
            if (item.IsSkin)
                item.gameObject.SetActive(filter == PregameItemFilter.Theme);
            else
                item.gameObject.SetActive(filter == PregameItemFilter.BoosterAndEffector);
        }

        foreach (var filterWidget in FindObjectsOfType<PregameItemFilterWidget>())
        {
            filterWidget.UpdateUI();
        }
        
        itemsTable.Reposition();

        // Shop button, traced: in the GamePlayScreen scene it stays hidden; in other scenes Theme
        // shows it and BoosterAndEffector hides it; a non-empty sponsor ThemeId for the current
        // level hides it in any scene, because that check runs last.
        if (Application.loadedLevelName == "GamePlayScreen")
            shopButton.SetActive(false);

        if ((filter == PregameItemFilter.Theme) &&
            (Application.loadedLevelName != "GamePlayScreen"))
            shopButton.SetActive(true);

        if ((filter != PregameItemFilter.Theme && Application.loadedLevelName != "GamePlayScreen") || !string.IsNullOrEmpty(AppRegionMeta.Active.GetSponsor(TheGame.LevelId).ThemeId)) 
            shopButton.SetActive(false);
    }
    
    private void Awake()
    {
        this.currentFilter = PregameItemFilter.Theme;
    }

    void Start()
    {
        UpdateHeaderLabel();
    }

    void OnDestroy()
    {
        foreach (PreGameItem item in items)
        {
            if (item.ToggledOn)
                item.TryToggle();
        }
        
        if (this.items != null)
        {
            foreach (PreGameItem item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();
            items = null;
        }
    }

    private int SelectedItemsCount
    {
        get
        {
            int count = 0;
            foreach (var item in items)
            {
                if (item.ToggledOn)
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Example: with two rows toggled on, the label is the localized select-item text plus " (2)";
    /// with none toggled on, it is the bare text.
    /// </summary>
    private void UpdateHeaderLabel()
    {
        string headerText = Locale.Strings.PreGameDialog_selectItem;

        int count    = SelectedItemsCount;

        if (count > 0)
        {
            headerText += " (" + count + ")";
        }

        itemsTableHeader.text = headerText;
    }

    internal void OnItemCheck(PreGameItem item, bool check)
    {
        if (check)
        {
            GlobalManager.PlaySFX(sfx_check);
        }
        else
        {
            GlobalManager.PlaySFX(sfx_uncheck);
        }

        // speed multiplier item
        Conversion conversion = item.OriginalConversion;
        // Only rows whose output is a speed multiplier affect the adjuster: checking parses the
        // multiplier from the output key and locks the adjuster at that speed, and unchecking
        // unlocks it.
        if (conversion.Output.IsSpeedMultiplier)
        {
            float newSpeed;
            Conversion s = item.OriginalConversion;
            CurrencyHelper.ParseSpeedMultiplier(s.Output.conversionKey, out newSpeed);
            if (check)
                speedAdjuster.Fix(newSpeed);
            else
                speedAdjuster.UnFix();
        }

        UpdateHeaderLabel();
    }

    /// <summary>
    /// Adds a row for a conversion unless it is invalid, is permanent with a current output amount
    /// of zero or more, or duplicates an existing row.
    /// </summary>
    private void AddPreGameItem(Conversion conversion)
    {
        if (conversion.IsValid == false)
            return;

        if (conversion.IsPermanent && conversion.OutputCurrentAmount >= 0)
            return;

        // Duplicate rule: for a permanent conversion, any row with an equal output stops the add.
        // For a non-permanent one, the existing row must also be free to use and have the same
        // triggers; otherwise the search continues.
        foreach (var item in items)
        {
            var s = item.OriginalConversion;
            if (s.Output.Equals(conversion.Output))
            {
                if (conversion.IsPermanent == false)
                {
                    if (item.IsFreeToUse == false)
                        continue;

                    Conversion c = item.OriginalConversion;
                    if (c.Output.triggers != conversion.Output.triggers)
                        continue;
                }

                return;
            }
        }

        PreGameItem newItem = Instantiate(pregameItem_prefab) as PreGameItem;
        newItem.Setup(ref conversion);
        // Every UIDragCamera on the row gets the table's draggable camera, so dragging on the row
        // scrolls the list; the prefab root must carry one.
        newItem.gameObject.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
        foreach (var dragcam in newItem.gameObject.GetComponentsInChildren<UIDragCamera>())
        {
            dragcam.draggableCamera = draggableCamera;
        }
        newItem.transform.parent = itemsTable.transform;
        newItem.transform.localPosition = Vector3.zero;
        newItem.transform.localScale = Vector3.one;

        newItem.parentDialog = parentDialog;
        newItem.itemTable = this;
        newItem.description = description;

        newItem.name = GetStringForSorting(newItem);

        this.items.Add(newItem);
    }
    /// <summary>
    /// Adds a row only when the product's ProductType attribute is "Skin"; skins skip the duplicate
    /// checks that conversions go through.
    /// </summary>
    private void AddPreGameItem(DdbItem skin)
    {
        if (skin.GetAttribute("ProductType") != "Skin")
            return;

        var newItem = Instantiate(pregameItem_prefab) as PreGameItem;
        newItem.gameObject.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
        foreach (var dragcam in newItem.gameObject.GetComponentsInChildren<UIDragCamera>())
        {
            dragcam.draggableCamera = draggableCamera;
        }
        newItem.transform.parent = itemsTable.transform;
        newItem.transform.localPosition = Vector3.zero;
        newItem.transform.localScale = Vector3.one;

        newItem.parentDialog = parentDialog;
        newItem.itemTable = this;
        newItem.description = description;
        newItem.Setup(skin);
        newItem.name = skin.GetAttribute("Name");
        // A skin that starts toggled on gets a "0000" prefix, which moves it toward the front of
        // the name sort; the default-skin pass in Set matches on the raw Name, so a prefixed row
        // is never toggled there.
        if (newItem.ToggledOn)
            newItem.name = "0000" + newItem.name;
        this.items.Add(newItem);
    }
    /// <summary>
    /// Concatenates two-digit fields: output key, input key, 01 or 00 for permanent, then triggers
    /// or 00. Example: output 3, input 12, not permanent, triggers 5 gives "03120005"; a value of
    /// 100 or more takes three digits.
    /// </summary>
    private string GetStringForSorting(PreGameItem item)
    {
        string sortString = string.Empty;

        Conversion conversion = item.OriginalConversion;
        sortString += ((int)conversion.Output.conversionKey).ToString("00");
        sortString += ((int)conversion.Input.conversionKey).ToString("00");
        sortString += conversion.IsPermanent ? ((int)1).ToString("00") : ((int)0).ToString("00");
        sortString += conversion.Output.triggers.HasValue ? conversion.Output.triggers.Value.ToString("00") : "00";

        return sortString;
    }

    /// <summary>
    /// DestroyImmediate removes the old rows at once, so the rows Set adds next and the grid
    /// Reposition do not see them; Destroy would keep them until the frame ends.
    /// </summary>
    private void Clear()
    {
        foreach (PreGameItem item in items)
        {
            GameObject.DestroyImmediate(item.gameObject);
        }
        items.Clear();

        UpdateHeaderLabel();
    }

    public void Set(bool isThapsterMode)
    {
        Clear();

        List<Conversion> conversions = ConversionsTable.Instance.GetAllPreGameItemConversions(isThapsterMode);
        for (int i = 0; i < conversions.Count; i++)
        {
            AddPreGameItem(conversions[i]);
        }
        var isSelected = false;
        var isVIP = VIPManagerInstance.Instance.IsActive();
        var themeId = AppRegionMeta.Active.GetSponsor(TheGame.LevelId).ThemeId;
        
        var skinProducts = new List<DdbItem>();
        if (!string.IsNullOrEmpty(themeId))
        {
            skinProducts = new List<DdbItem>() { ProductsTable.Instance.GetProduct(themeId) };
        }
        if (skinProducts.Count == 0 || skinProducts[0] == null)
        {
            skinProducts = ProductsTable.Instance.GetFavoriteSkin();
            for (int i = 0; i < skinProducts.Count; i++)
            {
                // A favourite is skipped when it is free only for VIP and VIP is off, or when its
                // minimum level exceeds the account level.
                if (!isVIP && ProductsTable.Instance.IsFreeSkinForVIPOnly(skinProducts[i].GetHashKey()))
                    continue;

                if (ProductsTable.Instance.GetMinimumLevelRequired(skinProducts[i].GetHashKey()) > AccountPortal.CurrentAccountLevel)
                    continue;

                if (string.Equals(UserTheme.LastSelectedTheme, skinProducts[i].GetHashKey()))
                {
                    isSelected = true;
                }

                AddPreGameItem(skinProducts[i]);
            }
        }
        else
        {
            AddPreGameItem(skinProducts[0]);
        }

        // Rows sort by object name, and the first row after sorting fills the description.
        items.Sort(delegate (PreGameItem a, PreGameItem b)
        {
            return a.name.CompareTo(b.name);
        });

        if (items.Count > 0)
        {
            description.SetItem(items[0]);
        }

        // For each free-to-use row, every other free-to-use row with an equal output and the same
        // triggers is hidden, and then the row shows itself. Example: with rows A then B, A hides
        // B, B hides A, and B ends active.
        foreach (PreGameItem item in items)
        {
            if (item.IsFreeToUse)
            {
                Conversion conversionA = item.OriginalConversion;
                foreach (PreGameItem item2 in items)
                {
                    if (item == item2)
                        continue;

                    if (item2.IsFreeToUse == false)
                        continue;

                    Conversion conversionB = item2.OriginalConversion;
                    if (conversionA.Output == conversionB.Output)
                    {
                        if (conversionA.Output.triggers == conversionB.Output.triggers)
                            item2.gameObject.SetActive(false);
                    }
                }
                item.gameObject.SetActive(true);
            }
        }

        // When no favourite matched the last selected theme, each row named like the last product
        // in skinProducts is toggled through ToggleCall; with a sponsor theme, that product is the
        // sponsor skin.
        if(skinProducts != null && skinProducts.Count > 0)
        {
            foreach (var item in items)
            {
                if (!isSelected && string.Equals(item.name, skinProducts[skinProducts.Count - 1].GetAttribute("Name")))
                {
                    item.ToggleCall();
                }
            }
        }

        ApplyFilter(this.currentFilter);
    }

    /// <summary>
    /// Keeps the meta of only the first toggled-on row for each item type and triggers pair;
    /// KeyValuePair compares both parts by value.
    /// </summary>
    public PreGameItemMeta[] GenerateEnabledItemArray()
    {
        var metaList = new List<PreGameItemMeta>();

        // 미리 활성화된 아이템이 이 리스트에 포함되어 옴.
        // 이를 회피하기 위한 리스트.
        var duplicationList = new List<KeyValuePair<ConversionKey, int?>>();

        foreach (var item in items)
        {
            if (item.ToggledOn)
            {
                var meta = item.GeneratePreGameItemMeta();
                var keyValue = new KeyValuePair<ConversionKey, int?>(meta.itemType, meta.triggers);

                if (duplicationList.Contains(keyValue))
                    continue;

                metaList.Add(meta);
                duplicationList.Add(keyValue);
            }
        }

        return metaList.ToArray();
    }

    /// <summary>
    /// Returns the product id of the first toggled-on skin row in list order, or null when no skin
    /// is toggled on.
    /// </summary>
    public string GetSelectedThemeProductId()
    {
        foreach (var item in items)
        {
            if (item.ToggledOn)
            {
                if (item.IsSkin)
                {
                    var meta = item.GeneratePreGameItemMeta();
                    return meta.SkinProductId;
                }
            }
        }

        return null;
    }
}
