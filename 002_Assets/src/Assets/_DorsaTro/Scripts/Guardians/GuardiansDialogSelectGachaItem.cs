/*
 * Shows one owned gacha ticket: Setup sets its sprite and owned count, a click passes the item to
 * the parent GuardiansDialogSelectGachaGrid, and Select and Deselect turn its highlight on or off
 * as the grid decides.
 */
using UnityEngine;

public class GuardiansDialogSelectGachaItem : MonoBehaviour
{
    public GuardiansDialogSelectGachaGrid parentGrid;
    public UIDragCamera dragCamera;
    public GameObject highlight;
    public UISprite gachaSprite;
    public UILabel amountLabel;

    private string themeProductId;

    public GuardianGacha GuardianGacha
    {
        get;
        private set;
    }

    public void SetDraggableCamera(UIDraggableCamera draggableCamera)
    {
        dragCamera.draggableCamera = draggableCamera;
    }

    public void Setup(GuardianGacha gacha, string themeProductId)
    {
        this.themeProductId = themeProductId;

        GuardianGacha = gacha;

        gachaSprite.spriteName = gacha.SpriteName;

        amountLabel.text = gacha.AmountOwn.ToString();
    }

    /// <summary>
    /// NGUI sends OnClick to this object when it is tapped; the grid, not this item, decides the
    /// selection.
    /// </summary>
    void OnClick()
    {
        parentGrid.OnSelect(this);
    }

    public void Select()
    {
        highlight.SetActive(true);
    }

    public void Deselect()
    {
        highlight.SetActive(false);
    }

    public void Set_EmptySlot()
    {
    }

    public void Set_DisableSlot()
    {
    }
}
