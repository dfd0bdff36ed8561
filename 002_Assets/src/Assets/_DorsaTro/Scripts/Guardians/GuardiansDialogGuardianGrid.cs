/*
 * Drives the row of guardian slot cards for one theme and the two button groups that swap when a
 * card is picked. Setup must run first, because it fills items with the child cards and numbers
 * them; SetTheme then fills the cards by position from GuardianOrderCache's id array for the
 * theme. Cards report clicks through OnItemClicked, which stores the pick in the parent
 * GuardiansDialog's selectedSlot. Only in the Default_Own state does a click go further: an empty
 * card starts editing and a filled card shows its details. Cancel, which Remove also ends with,
 * clears the pick and brings the theme panel back.
 */
using UnityEngine;

/// <summary>
/// 偽守護者總覽卡片列表.
/// </summary>
public class GuardiansDialogGuardianGrid : MonoBehaviour
{
    /// <summary>
    /// 卡片列表
    /// </summary>
    public UIGrid itemsGrid;

    /// <summary>
    /// 守護者選擇狀態的按鈕群組
    /// </summary>
    public GameObject buttons_guardianSelected;

    /// <summary>
    /// 守護者未選擇狀態的按鈕群組
    /// </summary>
    public GameObject buttons_guardianNotSelected;

    /// <summary>
    /// 父系物件
    /// </summary>
    private GuardiansDialog guardianDialog;

    /// <summary>
    /// 偽守護者總覽卡片清單
    /// </summary>
    public GuardiansDialogGuardianItem[] items
    {
        get;
        private set;
    }

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        // The parent dialog holds the shared state the methods below read and change:
        // selectedSlot, themePanel and guardianInfo.
        guardianDialog = gameObject.GetComponentInParent<GuardiansDialog>();

        buttons_guardianSelected.SetActive(false);
        buttons_guardianNotSelected.SetActive(true);
    }

    /// <summary>
    /// 安裝
    /// </summary>
    public void Setup()
    {
        // Cards are taken in hierarchy order, so the first child card gets SlotIndex 0, which is
        // also the index SetTheme uses to match a card to a position in the cached id array.
        items = GetComponentsInChildren<GuardiansDialogGuardianItem>();
        int i = 0;
        foreach (var item in items)
        {
            item.SlotIndex = i++;
            item.SetState_AvailableSlot();
        }
    }

    /// <summary>
    /// 更換主題
    /// </summary>
    /// <param name="themeProductId"></param>
    public void SetTheme(string themeProductId)
    {
        // Every card is emptied first, so a theme with no cached order (null) leaves all slots
        // available instead of keeping the previous theme's guardians.
        foreach (GuardiansDialogGuardianItem item in items)
        {
            item.SetState_AvailableSlot();
        }

        string[] guardianInstanceIds = GuardianOrderCache.Get(themeProductId, true);

        if (guardianInstanceIds != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                // Cards past the end of the array stay empty and ids past the card count are
                // ignored: with ids a and b and four cards, cards 0 and 1 get guardians and cards
                // 2 and 3 stay available. If an id's instance is not valid, SetGuardianInstance
                // already puts the card back to available and the Idle call returns without
                // changing it.
                if (guardianInstanceIds.Length > i)
                {
                    items[i].SetGuardianInstance(GuardianInstance.Get(guardianInstanceIds[i]));
                    items[i].SetState_GuardianSlot_Idle();
                }
                else
                {
                    items[i].SetState_AvailableSlot();
                }
            }
        }

        buttons_guardianSelected.SetActive(false);
        buttons_guardianNotSelected.SetActive(true);
    }

    /// <summary>
    /// 更換守護者
    /// </summary>
    private void Change()
    {
        MeldaniaAnalyticsTagManager.TrackEventGuardian("change", guardianDialog.name);

        // selectedSlot is left as OnItemClicked set it while the dialog switches to Editing and
        // refreshes.
        guardianDialog.ChangeState(GuardiansDialogState.Editing);
        guardianDialog.RefreshUI(false);
    }

    /// <summary>
    /// 取消
    /// </summary>
    private void Cancel()
    {
        if (guardianDialog.selectedSlot != null)
        {
            guardianDialog.selectedSlot.SetSelectionBackground(false);
        }

        // Cleared only after its highlight is turned off, so the earlier card is not left
        // highlighted.
        guardianDialog.selectedSlot = null;

        buttons_guardianSelected.SetActive(false);
        buttons_guardianNotSelected.SetActive(true);

        guardianDialog.themePanel.gameObject.SetActive(true);
        guardianDialog.guardianInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// 移除守護者
    /// </summary>
    private void Remove()
    {
        if (guardianDialog.selectedSlot != null)
        {
            // Logging and removal happen only when a card is picked; either way Cancel then resets
            // the pick and the panels.
            MeldaniaAnalyticsTagManager.TrackEventGuardian("remove", guardianDialog.selectedSlot.GuardianInstance.Name);
            guardianDialog.selectedSlot.RemoveFromSlot();
        }

        Cancel(); 
    }

    /// <summary>
    /// 選擇槽位
    /// </summary>
    /// <param name="item"></param>
    public void OnItemClicked(GuardiansDialogGuardianItem item)
    {
        // The previous card loses its highlight and goes back to its idle animation before the new
        // card replaces it. Clicking the same card again also runs this on it, and the card's
        // Clicked turns the highlight back on afterwards.
        if (guardianDialog.selectedSlot != null)
        {
            guardianDialog.selectedSlot.SetSelectionBackground(false);
            guardianDialog.selectedSlot.Unselected();
        }

        guardianDialog.selectedSlot = item;

        // In any other state the click only changes the stored pick. A DisabledSlot card does
        // nothing more in any state.
        if (guardianDialog.GuardiansDialogState == GuardiansDialogState.Default_Own)
        {
            if (item.State == GuardiansDialogGuardianItemState.AvailbleSlot)
            {
                // 開啟指派守護者視窗
                Change();
            }
            else if (item.State == GuardiansDialogGuardianItemState.GuardianSlot)
            {
                buttons_guardianSelected.SetActive(true);
                buttons_guardianNotSelected.SetActive(false);

                guardianDialog.themePanel.gameObject.SetActive(false);
                guardianDialog.guardianInfo.gameObject.SetActive(true);
                guardianDialog.guardianInfo.Set(item.GuardianInstance);
            }
        }
    }
}
