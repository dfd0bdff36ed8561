/*
 * Lists the eggs the player owns as selectable items and shows the chosen egg's details. SetTheme
 * rebuilds the list from GuardianEgg.GetAllOwn each time by destroying the old items and creating
 * one item per egg under the grid. If there are eggs, it selects the first item and shows the egg
 * info with the confirm and cancel buttons; if there are none, it shows the shop ad and the theme
 * panel instead. Items call back into OnSelect, which highlights only the picked item and stores
 * it as SelectedItem.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 選擇蛋的格線
/// </summary>
public class GuardiansDialogSelectEggGrid : MonoBehaviour
{
    /// <summary>
    /// 物品的prefab
    /// </summary>
    public GuardiansDialogSelectEggItem itemPrefab;
    /// <summary>
    /// 可拖曳相機
    /// </summary>
    public UIDraggableCamera draggableCamera;
    /// <summary>
    /// 物品排列的格線
    /// </summary>
    public UIGrid itemsGrid;
    /// <summary>
    /// 偽守護者dialog
    /// </summary>
    public GuardiansDialog guardiansDialog;
    /// <summary>
    /// 蛋的資訊
    /// </summary>
    public GuardiansDialogEggInfo eggInfo;
    /// <summary>
    /// 守護者蛋商店廣告
    /// </summary>
    public GuardianEggShopAd guardianEggShopAd;
    /// <summary>
    /// 取消按鈕
    /// </summary>
    public GameObject cancelButton;
    /// <summary>
    /// 確認按鈕
    /// </summary>
    public GameObject confirmButton;

    /// <summary>
    /// 最後更換的theme的ID
    /// </summary>
    private string lastThemeProductId;
    /// <summary>
    /// 物品清單
    /// </summary>
    private List<GuardiansDialogSelectEggItem> itemList = new List<GuardiansDialogSelectEggItem>();

    /// <summary>
    /// 已選擇的item
    /// </summary>
    public GuardiansDialogSelectEggItem SelectedItem
    {
        get;
        private set;
    }

    /// <summary>
    /// 更換theme
    /// </summary>
    /// <param name="themeProductId">theme的ID</param>
    public void SetTheme(string themeProductId)
    {
        // 相機回到初始位置
        draggableCamera.transform.localPosition = Vector3.zero;

        // 刪除所有items
        foreach (GuardiansDialogSelectEggItem item in itemList)
        {
            // DestroyImmediate removes the old items at once, so they are gone from the grid's
            // children when the new items are added and laid out.
            DestroyImmediate(item.gameObject);
        }
        itemList.Clear();

        // 從GuardianEgg取得資料
        GuardianEgg[] guardianEggs = GuardianEgg.GetAllOwn();

        // 建立新的items
        foreach (GuardianEgg egg in guardianEggs)
        {
            // Every owned egg gets an item whatever the theme; the theme id is only passed on to
            // the item.
            AddItem(egg, themeProductId);
        }

        if (itemList.Count > 0)
        {
            guardianEggShopAd.gameObject.SetActive(false);
            guardiansDialog.eggInfo.gameObject.SetActive(true);
            guardiansDialog.themePanel.gameObject.SetActive(false);

            confirmButton.SetActive(true);
            cancelButton.SetActive(true);

            // Selecting the first item means the info panel always has an egg to show when the
            // list is not empty.
            OnSelect(itemList[0]);
        }
        else
        {
            guardianEggShopAd.gameObject.SetActive(true);
            guardiansDialog.eggInfo.gameObject.SetActive(false);
            guardiansDialog.themePanel.gameObject.SetActive(true);

            confirmButton.SetActive(false);
            cancelButton.SetActive(false);
        }

        // This only flags the grid to lay out its new children later, not right away.
        itemsGrid.repositionNow = true;

        lastThemeProductId = themeProductId;
    }

    /// <summary>
    /// 增加item
    /// </summary>
    /// <param name="egg">守護者蛋</param>
    /// <param name="themeProductId">theme的ID</param>
    private GuardiansDialogSelectEggItem AddItem(GuardianEgg egg, string themeProductId)
    {
        GuardiansDialogSelectEggItem item = Instantiate(itemPrefab);
        // The item's name is the egg's trigger value padded to four digits, so 7 becomes 0007 and
        // 12 becomes 0012, and the names sort alphabetically in numeric order.
        item.name = egg.conversionAttribute.triggers.Value.ToString("0000");
        item.parentGrid = this;

        item.Setup(egg, themeProductId);

        // With worldPositionStays set to false, the prefab keeps its local position, rotation and
        // scale under the grid.
        item.gameObject.transform.SetParent(itemsGrid.transform, false);

        // Dragging on an item scrolls the list camera.
        item.dragCamera.draggableCamera = draggableCamera;

        itemList.Add(item);

        return item;
    }

    /// <summary>
    /// 選擇item
    /// </summary>
    /// <param name="item"></param>
    public void OnSelect(GuardiansDialogSelectEggItem item)
    {
        foreach (GuardiansDialogSelectEggItem i in itemList)
        {
            // Every other item is deselected. If item is not in the list, nothing is highlighted
            // and SelectedItem keeps its old value, but the info panel still shows item's egg.
            if (i == item)
            {
                i.Select();

                SelectedItem = item;
            }
            else
            {
                i.Deselect();
            }
        }

        // This fills the grid's own eggInfo reference, while SetTheme turns the dialog's eggInfo
        // on and off.
        eggInfo.Set(item.GuardianEgg);
    }
}
