/*
 * Builds a horizontal picker of theme items. SetUp sorts the theme records, creates one item per
 * record through AddItem, and lays out the grid once at the end. Each item keeps a link back to
 * this grid, so a click comes to OnItemClicked, which passes the new selection to the dialog and
 * marks the item's toggle. The dialog's SelectedTheme is the shared state: AddItem, RefreshUI and
 * AutoMove all read it to decide which item is highlighted or scrolled to.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class GuardiansDialogThemeGrid : MonoBehaviour
{
    public GuardiansDialogThemeItem itemPrefab;
    public GuardiansDialog guardianDialog;

    public UIDraggableCamera draggableCamera;
    public UIGrid itemsGrid;

    public NGUIToggleGroup group;

    List<GuardiansDialogThemeItem> themeItems;

    public void SetUp(List<DdbItem> data) {
        // The records are ordered by theme rarity, then by release date ticks, with int.MaxValue
        // used when a theme has no release date. The sort builds a new list, so the caller's list
        // keeps its order.
        var copyData = data.OrderBy(x => Theme.Get(x.GetHashKey()).Rarity).ThenBy(x => Theme.Get(x.GetHashKey()).ReleaseDateTimeUTC == null ? int.MaxValue : Theme.Get(x.GetHashKey()).ReleaseDateTimeUTC.Value.Ticks).ToList();
        for (int i = 0; i < copyData.Count; i++) {
            AddItem(copyData[i].GetHashKey(), i);
        }
        // Reposition runs once after every item exists, so the layout is worked out a single time.
        itemsGrid.Reposition();
    }

	public void AddItem(string themeProductId, int index) {
        GuardiansDialogThemeItem item = GameObject.Instantiate(itemPrefab) as GuardiansDialogThemeItem;
        item.parentGrid = this;
        // Three-digit names keep name order the same as list order: index 7 becomes "007", which
        // sorts before "010".
        item.gameObject.name = index.ToString("000");
        item.SetTheme(Theme.Get(themeProductId));
        // Passing false keeps the prefab's local position, rotation and scale under the grid.
        item.gameObject.transform.SetParent(itemsGrid.transform, false);

        item.dragCamera.draggableCamera = draggableCamera;
        item.productIcon.Set(themeProductId);
        item.toggle.toggleGroup = group;
        item.toggle.id = themeProductId;

        // Only the item that matches the dialog's current selection is selected in the toggle
        // group.
        if (guardianDialog.SelectedTheme == themeProductId) {
            group.SelectItem(themeProductId);
        }

        item.RefreshUI();
        // The list is created on the first AddItem. Until then RefreshUI does nothing, and
        // AutoMove needs at least one item to have been added.
        if (themeItems == null) {
            themeItems = new List<GuardiansDialogThemeItem>();
        }
        themeItems.Add(item);
    }

    public void AutoMove() {
        // Example: cellWidth 150 with the selected theme at index 4 gives x = 600 - 100 = 500. If
        // no item matches, index is -1 and x lands left of the first cell.
        int index = themeItems.FindIndex(i => i.Theme.Id == guardianDialog.SelectedTheme);
        draggableCamera.gameObject.transform.localPosition = new Vector3(itemsGrid.cellWidth * index - itemsGrid.cellWidth/1.5f, draggableCamera.gameObject.transform.localPosition.y, draggableCamera.gameObject.transform.localPosition.z);
        draggableCamera.currentMomentum = new Vector2(10,0);
    }

    public void OnItemClicked(GuardiansDialogThemeItem item) {
        MeldaniaAnalyticsTagManager.TrackEventTheme("view theme", item.Theme.Name);
        guardianDialog.Select(item.Theme.Id);
        item.toggle.OnSelectToggle();
    }

    public void RefreshUI() {
        if (themeItems != null) {
            foreach (GuardiansDialogThemeItem item in themeItems) {
                item.RefreshUI();
            }
            // After every item refreshes, the group selection is set again from the dialog's
            // current theme.
            group.SelectItem(guardianDialog.SelectedTheme);
        }
    }
}
