/*
 * Represents one guardian slot card whose State is one of three looks: holding a guardian, empty
 * and available, or disabled. The grid reads State and GuardianInstance to decide what a click
 * does, and Clicked reports to the parent GuardiansDialogGuardianGrid before highlighting the
 * card. Putting a guardian on the card takes two steps. First SetGuardianInstance fills the name,
 * stars, experience and 3D model, then a SetState_GuardianSlot call switches the visuals.
 * RemoveFromSlot writes the change back to GuardianOrderCache for the guardian's hosting theme.
 */
using UnityEngine;

/// <summary>
/// 塞入偽守護者狀態卡片的狀態
/// </summary>
public enum GuardiansDialogGuardianItemState
{
    /// <summary>
    /// 有配置偽守護者
    /// </summary>
    GuardianSlot,
    /// <summary>
    /// 還未配置偽守護者
    /// </summary>
    AvailbleSlot,
    /// <summary>
    /// 尚不可配置偽守護者
    /// </summary>
    DisabledSlot
}

/// <summary>
/// 塞入偽守護者狀態卡片
/// </summary>
public class GuardiansDialogGuardianItem : MonoBehaviour
{
    /// <summary>
    /// 選擇時顯示的背景圖
    /// </summary>
    public GameObject BG_Select;
    /// <summary>
    /// 未選擇時顯示的背景圖
    /// </summary>
    public GameObject BG_Unselect;

    /// <summary>
    /// 編輯用的按鈕
    /// </summary>
    public GameObject EditOverlay;

    /// <summary>
    /// 有配置守護者時的樣式
    /// </summary>
    public GameObject GuardianSlot;

    /// <summary>
    /// 還未配置偽守護者時的樣式
    /// </summary>
    public GameObject AvailableSlot;

    /// <summary>
    /// 尚不可配置偽守護者時的樣式
    /// </summary>
    public GameObject DisabledSlot;

    /// <summary>
    /// 顯示名稱的文字標籤
    /// </summary>
    public UILabel name;

    /// <summary>
    /// 守護者的經驗值
    /// </summary>
    public GuardianExpWidget guardianExpWidget;

    /// <summary>
    /// 3D 守護者模型
    /// </summary>
    public GuardianRenderer guardianRenderer;

    /// <summary>
    /// 顯示守護者星等用的星星
    /// </summary>
    public RarityStarWidget rarityStarWidget;

    /// <summary>
    /// 父系
    /// </summary>
    private GuardiansDialogGuardianGrid parentGrid;

    /// <summary>
    /// 狀態
    /// </summary>
    public GuardiansDialogGuardianItemState State
    {
        get;
        private set;
    }

    /// <summary>
    /// 設置守護者
    /// </summary>
    public GuardianInstance GuardianInstance
    {
        get;
        private set;
    }

    /// <summary>
    /// Slot 位置編號
    /// </summary>
    public int SlotIndex
    {
        get;
        set;
    }

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        // The parent grid is found once here, and Clicked depends on it.
        parentGrid = gameObject.GetComponentInParent<GuardiansDialogGuardianGrid>();
        SetSelectionBackground(false);
    }

    /// <summary>
    /// 設置選擇狀態
    /// </summary>
    /// <param name="isSelected"></param>
    public void SetSelectionBackground(bool isSelected)
    {
        BG_Select.SetActive(isSelected);
        BG_Unselect.SetActive(true);
    }

    /// <summary>
    /// 選擇偽守護者
    /// </summary>
    public void Clicked()
    {
        // The grid is told first so it can remove the previous card's highlight. Highlighting
        // after that keeps this card highlighted even when it was also the previous pick.
        parentGrid.OnItemClicked(this);
        SetSelectionBackground(true);

        guardianRenderer.AnimateHappy(false, 0f);
        guardianRenderer.PlaySound();
    }

    /// <summary>
    /// 取消守護者
    /// </summary>
    public void Unselected()
    {
        guardianRenderer.AnimateIdle();
    }

    /// <summary>
    /// 移除偽守護者
    /// </summary>
    [System.Obsolete]
    void RemoveClicked()
    {
        RemoveFromSlot();
    }

    /// <summary>
    /// 從位置中移除偽守護者
    /// </summary>
    public void RemoveFromSlot()
    {
        // Nothing is removed unless the stored guardian is valid and names a hosting theme.
        if (!GuardianInstance.IsValid)
        {
            return;
        }

        string themeProductId = GuardianInstance.HostingThemeProductId;

        if (string.IsNullOrEmpty(themeProductId))
        {
            return;
        }

        string[] guardianInstanceIds = GuardianOrderCache.Get(themeProductId, true);

        // The id is overwritten with an empty string, not removed, so the other ids keep their
        // positions, which SetTheme maps one to one onto slot cards. Removing b from a, b, c gives
        // a, empty, c, so card 2 still shows c. Only the first matching entry is replaced.
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>(guardianInstanceIds);

        if (list.Contains(GuardianInstance.Id))
        {
            list[list.IndexOf(GuardianInstance.Id)] = string.Empty;
        }

        // The updated order is written back before the card itself is reset to available.
        GuardianOrderCache.Set(themeProductId, list.ToArray());

        SetState_AvailableSlot();
    }

    /// <summary>
    /// 設置守護者實體.
    /// </summary>
    /// <param name="guardianInstance"></param>
    public void SetGuardianInstance(GuardianInstance guardianInstance)
    {
        // The instance is stored before the validity check, but an invalid one is then replaced by
        // the default value inside SetState_AvailableSlot.
        GuardianInstance = guardianInstance;

        if (!guardianInstance.IsValid)
        {
            guardianRenderer.SetGuardianId(null);
            SetState_AvailableSlot();
        }
        else
        {
            // State does not change on this path; a SetState_GuardianSlot call must follow before
            // the guardian visuals show.
            guardianRenderer.SetGuardianId(guardianInstance.GuardianId);

            name.text = guardianInstance.Name;

            rarityStarWidget.Set(guardianInstance.Rarity);

            guardianExpWidget.Set(guardianInstance);
        }
    }

    /// <summary>
    /// 設定為配置有守護者
    /// </summary>
    public void SetState_GuardianSlot_Idle()
    {
        // With no valid guardian this returns early, and the card keeps whatever state and visuals
        // it had.
        if (!GuardianInstance.IsValid)
        {
            return;
        }

        State = GuardiansDialogGuardianItemState.GuardianSlot;

        GuardianSlot.SetActive(true);
        AvailableSlot.SetActive(false);
        DisabledSlot.SetActive(false);

        // The Idle look differs from the Edit look only by hiding the edit overlay and showing the
        // name and the experience widget.
        EditOverlay.SetActive(false);

        name.gameObject.SetActive(true);
        guardianExpWidget.gameObject.SetActive(true);
        guardianRenderer.gameObject.SetActive(true);

        SetSelectionBackground(false);
    }

    /// <summary>
    /// 設定為編輯直接
    /// </summary>
    public void SetState_GuardianSlot_Edit()
    {
        if (!GuardianInstance.IsValid)
        {
            return;
        }

        State = GuardiansDialogGuardianItemState.GuardianSlot;

        GuardianSlot.SetActive(true);
        AvailableSlot.SetActive(false);
        DisabledSlot.SetActive(false);

        EditOverlay.SetActive(true);
        name.gameObject.SetActive(false);
        guardianExpWidget.gameObject.SetActive(false);
        guardianRenderer.gameObject.SetActive(true);

        SetSelectionBackground(false);
    }

    /// <summary>
    /// 設定為空配置
    /// </summary>
    public void SetState_AvailableSlot()
    {
        // The stored guardian and the renderer's model are cleared along with the switch to the
        // empty look.
        State = GuardiansDialogGuardianItemState.AvailbleSlot;
        GuardianInstance = default(GuardianInstance);

        GuardianSlot.SetActive(false);
        AvailableSlot.SetActive(true);
        DisabledSlot.SetActive(false);

        EditOverlay.SetActive(false);

        guardianRenderer.SetGuardianId(null);
        guardianRenderer.gameObject.SetActive(false);

        SetSelectionBackground(false);
    }

    /// <summary>
    /// 設定為禁用配置
    /// </summary>
    public void SetState_DisableSlot()
    {
        // This clears the same data as the available state but shows the disabled look; the grid's
        // OnItemClicked does nothing more for a card in this state.
        State = GuardiansDialogGuardianItemState.DisabledSlot;
        GuardianInstance = default(GuardianInstance);

        GuardianSlot.SetActive(false);
        AvailableSlot.SetActive(false);
        DisabledSlot.SetActive(true);

        EditOverlay.SetActive(false);

        guardianRenderer.SetGuardianId(null);
        guardianRenderer.gameObject.SetActive(false);

        SetSelectionBackground(false);
    }
}
