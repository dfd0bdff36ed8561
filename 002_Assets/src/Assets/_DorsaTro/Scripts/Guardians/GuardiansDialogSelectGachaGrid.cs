/*
 * Lists the owned gacha tickets for picking and works like the egg list. SetTheme rebuilds the
 * items from GuardianGacha.GetAllOwn, selects the first and shows the gacha info, and OnSelect
 * keeps only the picked item highlighted. When no tickets are owned, it opens the gacha shop
 * instead. Once that shop closes, the dialog either refreshes or switches to SelectGacha,
 * depending on whether tickets are owned by then.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuardiansDialogSelectGachaGrid : MonoBehaviour
{
    public GuardiansDialogSelectGachaItem itemPrefab;
    public UIDraggableCamera draggableCamera;
    public UIGrid itemsGrid;
    public GuardiansDialog guardiansDialog;
    public GuardiansDialogGachaInfo gachaInfo;
    public GameObject cancelButton;
    public GameObject confirmButton;

    private string lastThemeProductId;
    private List<GuardiansDialogSelectGachaItem> itemList = new List<GuardiansDialogSelectGachaItem>();

    public GuardiansDialogSelectGachaItem SelectedItem
    {
        get;
        private set;
    }

    public void SetTheme(string themeProductId)
    {
        // 回到原本相機的位置
        draggableCamera.transform.localPosition = Vector3.zero;

        foreach (GuardiansDialogSelectGachaItem item in itemList)
        {
            // The old items are destroyed at once, so only the new items get laid out.
            DestroyImmediate(item.gameObject);
        }

        itemList.Clear();

        GuardianGacha[] guardianGachas = GuardianGacha.GetAllOwn();

        foreach (GuardianGacha gacha in guardianGachas)
        {
            AddItem(gacha, themeProductId);
        }

        if (itemList.Count > 0)
        {
            guardiansDialog.gachaInfo.gameObject.SetActive(true);
            guardiansDialog.themePanel.gameObject.SetActive(false);

            confirmButton.SetActive(true);
            cancelButton.SetActive(true);

            OnSelect(itemList[0]);
        }
        else
        {
            guardiansDialog.gachaInfo.gameObject.SetActive(false);
            guardiansDialog.themePanel.gameObject.SetActive(true);

            confirmButton.SetActive(false);
            cancelButton.SetActive(false);

            // 彈出召喚券的商店
            EasyShopDialog.Show(EasyShopType.GuardianGacha, () =>
            {
                // All purchase dialogs are dismissed good or bad
                if (GuardianGacha.GetAllOwn().Length == 0)
                {
                    // No tickets are owned even after the shop closed, so the dialog refreshes
                    // with true and its state stays the same.
                    guardiansDialog.RefreshUI(true);
                }
                else
                {
                    // Tickets are owned now, so the dialog switches to SelectGacha before it
                    // refreshes.
                    guardiansDialog.ChangeState(GuardiansDialogState.SelectGacha);
                    guardiansDialog.RefreshUI(false);
                }
            }, (EasyShopSession)null, false);
        }

        itemsGrid.repositionNow = true;

        lastThemeProductId = themeProductId;
    }

    private GuardiansDialogSelectGachaItem AddItem(GuardianGacha gacha, string themeProductId)
    {
        GuardiansDialogSelectGachaItem item = Instantiate(itemPrefab);
        // The name is the rarity range with two digits each, so MinRarity 3 and MaxRarity 5 give
        // 03_05.
        item.name = gacha.MinRarity.ToString("00") + "_" + gacha.MaxRarity.ToString("00");
        item.parentGrid = this;

        item.Setup(gacha, themeProductId);

        item.gameObject.transform.SetParent(itemsGrid.transform, false);

        // Dragging on an item scrolls the list camera.
        item.dragCamera.draggableCamera = draggableCamera;

        itemList.Add(item);

        return item;
    }

    public void OnSelect(GuardiansDialogSelectGachaItem item)
    {
        foreach (GuardiansDialogSelectGachaItem i in itemList)
        {
            // Only the given item is highlighted and stored, and gachaInfo is filled from it even
            // when it is not in the list.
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

        gachaInfo.Set(item.GuardianGacha);
    }
}
