/*
 * Shows one theme in the picker grid and passes clicks back to the grid that owns it. SetTheme and
 * the parentGrid link must both be set before RefreshUI, which reads the theme and the dialog's
 * selected theme to decide what to show.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class GuardiansDialogThemeItem : MonoBehaviour
{
    public GuardiansDialogThemeGrid parentGrid;
    public UIDragCamera dragCamera;
	public ProductIcon productIcon;
	public Theme Theme { get; private set; }

    public NGUIToggle toggle;
	public Transform rootItem;
	public GameObject vipTag;
	public GameObject usableTag;
	public GameObject bgUsing;
	public GameObject selectRoot;
    public RarityStarWidget rarityStarWidget;
	public UILabel fragmentsLabel;

    /// <summary>
    /// Forwards the click to the owning grid, which updates the dialog's selection.
    /// </summary>
    void ItemClicked() {
        parentGrid.OnItemClicked(this);
    }

	public void SetTheme(Theme theme){
		this.Theme = theme;
	}

	public void RefreshUI(){
        vipTag.SetActive(Theme.IsVIPOnly);
        rarityStarWidget.Set(Theme.Rarity);
        usableTag.SetActive(Theme.IsUsable);
        // This background marks the theme last chosen for use, which can differ from the theme
        // selected in the dialog.
        bgUsing.SetActive(UserTheme.LastSelectedTheme==Theme.Id);

        // The fragment count shows only on the selected theme, and only if it is exchangeable, as
        // owned over required, such as "3/10".
        if (Theme.IsFragmentExchangable && parentGrid.guardianDialog.SelectedTheme == Theme.Id) {
            fragmentsLabel.gameObject.SetActive(true);
            fragmentsLabel.text = Theme.Fragment.AmountOwnCapped + "/" + Theme.Fragment.AmountRequiredToExchange;
        } else {
            fragmentsLabel.gameObject.SetActive(false);
        }
		selectRoot.SetActive(parentGrid.guardianDialog.SelectedTheme==Theme.Id);
		// The selected item sits at y 0 and every other item is lowered to y -20, so the selection
		// stands out.
		if(parentGrid.guardianDialog.SelectedTheme==Theme.Id){
			var pos = rootItem.localPosition;
			pos.y = 0;
			rootItem.localPosition = pos;
		}else{
			var pos = rootItem.localPosition;
			pos.y = -20;
			rootItem.localPosition = pos;
		}
	}
}
