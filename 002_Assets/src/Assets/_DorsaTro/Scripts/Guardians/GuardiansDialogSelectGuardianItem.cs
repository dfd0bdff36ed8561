/*
 * Shows one guardian in the assignment list with its icon and rarity, plus a used tag when the
 * guardian is already in the theme's slot order; the parent grid handles clicks and highlighting.
 */
using UnityEngine;

public class GuardiansDialogSelectGuardianItem : MonoBehaviour
{
    public GuardiansDialogSelectGuardianGrid parentGrid;
    public UIDragCamera dragCamera;
    public GameObject usedTag;
    public GameObject highlight;
    public RarityStarWidget rarityStarWidget;
    public GuardianIcon guardianIcon;

    public GuardianInstance GuardianInstance
    {
        get;
        private set;
    }

    public void SetDraggableCamera(UIDraggableCamera draggableCamera)
    {
        dragCamera.draggableCamera = draggableCamera;
    }

    public void Set_GuardianInstance(GuardianInstance guardianInstance, bool selectable)
    {
        GuardianInstance = guardianInstance;
        
        usedTag.SetActive(!selectable);
        
        guardianIcon.SetGuardianId(guardianInstance.GuardianId);
        
        rarityStarWidget.Set(guardianInstance.Rarity);
    }

    public void RefreshUI(Theme theme)
    {
        string[] guardianInstanceIds = GuardianOrderCache.Get(theme.Id, true);

        // Used means the instance id is in the theme's cached order: with a, empty, c, an item
        // holding c shows the tag and an item holding b does not.
        bool selectable = !System.Array.Exists(guardianInstanceIds, i => i == GuardianInstance.Id);

        usedTag.SetActive(!selectable);
    }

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
