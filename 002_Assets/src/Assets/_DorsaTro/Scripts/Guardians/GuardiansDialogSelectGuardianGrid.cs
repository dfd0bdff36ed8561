/*
 * Lists a theme's guardians so that one can be assigned to a slot, marking the ones already placed
 * in the theme. SetTheme clears the detail panel and builds one item per instance in
 * theme.GuardianInstances. It tags the used ones by checking GuardianOrderCache for the theme and
 * selects the first item so its details show in guardianInfo. With no guardians it shows the
 * summon ad instead, which IsShowingSummonAd reports.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuardiansDialogSelectGuardianGrid : MonoBehaviour
{
    public GuardiansDialogSelectGuardianItem itemPrefab;
    public UIDraggableCamera draggableCamera;
    public UIGrid itemsGrid;
    public GuardiansDialog guardiansDialog;
    public GuardiansDialogGuardianInfo guardianInfo;
    public GuadianSummonAd summonAd;
    public GameObject cancelButton;
    public GameObject assignButton;

    private Theme lastTheme;
    private List<GuardiansDialogSelectGuardianItem> itemList = new List<GuardiansDialogSelectGuardianItem>();

    public GuardiansDialogSelectGuardianItem SelectedItem
    {
        get;
        private set;
    }

    public bool IsShowingSummonAd
    {
        get
        {
            // This is true while the ad for an empty list is showing, which means the last
            // SetTheme found no guardians.
            return summonAd.gameObject.activeSelf;
        }
    }

    public void SetTheme(Theme theme)
    {
        // 回到原本相機的位置
        draggableCamera.transform.localPosition = Vector3.zero;

        // The detail panel is cleared first, so no earlier guardian stays visible while the list
        // is empty.
        guardianInfo.SetEmpty();

        foreach (GuardiansDialogSelectGuardianItem item in itemList)
        {
            DestroyImmediate(item.gameObject);
        }

        itemList.Clear();

        GuardianInstance[] guardianInstances = theme.GuardianInstances;

        foreach (GuardianInstance instance in guardianInstances)
        {
            AddItem(instance, theme);
        }

        // Once all items exist, each one works out its used tag again from the cache.
        foreach (GuardiansDialogSelectGuardianItem item in itemList)
        {
            item.RefreshUI(theme);
        }

        if (itemList.Count > 0)
        {
            // 隱藏召喚師的廣告
            summonAd.gameObject.SetActive(false);
            // 顯示偽守護者的資訊
            guardiansDialog.guardianInfo.gameObject.SetActive(true);
            // 隱藏主題面板
            guardiansDialog.themePanel.gameObject.SetActive(false);

            assignButton.SetActive(true);
            cancelButton.SetActive(true);

            OnSelect(itemList[0]);
        }
        else
        {
            // 顯示召喚師的廣告
            summonAd.gameObject.SetActive(true);
            // 隱藏偽守護者的資訊
            guardiansDialog.guardianInfo.gameObject.SetActive(false);
            // 顯示主題面板
            guardiansDialog.themePanel.gameObject.SetActive(true);

            assignButton.SetActive(false);
            cancelButton.SetActive(false);
        }

        itemsGrid.repositionNow = true;

        lastTheme = theme;
    }

    private GuardiansDialogSelectGuardianItem AddItem(GuardianInstance guardianInstance, Theme theme)
    {
        GuardiansDialogSelectGuardianItem item = Instantiate(itemPrefab);
        // The name is the guardian id padded to four digits, so 12 becomes 0012.
        item.name = guardianInstance.GuardianId.PadLeft(4, '0');
        item.parentGrid = this;

        bool selectable = true;
        string[] guardianInstanceIds = GuardianOrderCache.Get(theme.Id, true);
        // An instance counts as used when its id appears anywhere in the theme's cached slot
        // order; the loop keeps going after a match, but the result is the same.
        foreach (string id in guardianInstanceIds)
        {
            if (id == guardianInstance.Id)
            {
                selectable = false;
            }
        }

        item.Set_GuardianInstance(guardianInstance, selectable);

        item.gameObject.transform.SetParent(itemsGrid.transform, false);

        item.dragCamera.draggableCamera = draggableCamera;

        itemList.Add(item);

        return item;
    }

    public void OnSelect(GuardiansDialogSelectGuardianItem item)
    {
        foreach (GuardiansDialogSelectGuardianItem i in itemList)
        {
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

        // The detail panel shows the picked guardian, and Set hides it when that instance is not
        // valid.
        guardianInfo.Set(item.GuardianInstance);
    }
}
