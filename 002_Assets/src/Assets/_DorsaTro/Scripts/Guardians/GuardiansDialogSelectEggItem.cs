using UnityEngine;

/// <summary>
/// 選擇蛋item
/// </summary>
public class GuardiansDialogSelectEggItem : MonoBehaviour
{
    /// <summary>
    /// 父系
    /// </summary>
    public GuardiansDialogSelectEggGrid parentGrid;
    /// <summary>
    /// 可拖曳相機的UI控制
    /// </summary>
    public UIDragCamera dragCamera;
    /// <summary>
    /// 選中時亮起的顯示物件
    /// </summary>
    public GameObject highlight;
    /// <summary>
    /// 顯示蛋的圖片
    /// </summary>
    public UISprite eggSprite;
    /// <summary>
    /// 顯示數量的label
    /// </summary>
    public UILabel amountLabel;

    /// <summary>
    /// theme的ID
    /// </summary>
    private string themeProductId;

    /// <summary>
    /// 守護者蛋
    /// </summary>
    public GuardianEgg GuardianEgg
    {
        get;
        private set;
    }

    /// <summary>
    /// 守護者蛋的樂器
    /// </summary>
    public GuardianInstrument GuardianEggInstrument
    {
        get
        {
            // Only meaningful after Setup has assigned GuardianEgg.
            return GuardianEgg.Instrument;
        }
    }

    /// <summary>
    /// 設定可拖曳的相機
    /// </summary>
    /// <param name="draggableCamera"></param>
    public void SetDraggableCamera(UIDraggableCamera draggableCamera)
    {
        dragCamera.draggableCamera = draggableCamera;
    }

    /// <summary>
    /// 設定外觀
    /// </summary>
    /// <param name="egg">守護者蛋</param>
    /// <param name="themeProductId">theme的ID</param>
    public void Setup(GuardianEgg egg, string themeProductId)
    {
        this.themeProductId = themeProductId;
        GuardianEgg = egg;

        eggSprite.spriteName = egg.SpriteName;
        // The count is captured at Setup and changes only when the grid rebuilds its items.
        amountLabel.text = egg.AmountOwn.ToString();
    }

    /// <summary>
    /// 當選中
    /// </summary>
    private void OnClick()
    {
        // Highlighting and SelectedItem are handled by the grid for all items at once.
        parentGrid.OnSelect(this);
    }

    /// <summary>
    /// 選中
    /// </summary>
    public void Select()
    {
        // Only toggles the highlight. The grid tracks which item is selected.
        highlight.SetActive(true);
    }

    /// <summary>
    /// 取消選擇
    /// </summary>
    public void Deselect()
    {
        highlight.SetActive(false);
    }

    /// <summary>
    /// 設置為空的slot
    /// </summary>
    public void Set_EmptySlot()
    {
    }

    /// <summary>
    /// 設置為disable的Slot
    /// </summary>
    public void Set_DisableSlot()
    {
    }
}
