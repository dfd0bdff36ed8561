/*
 * Egg-shop prompt inside a GuardiansDialog. It can open the egg shop and, once the shop closes,
 * log whether an egg was bought and move the dialog to egg selection. It can also cancel back to
 * the Default_Own view.
 */
using UnityEngine;

public class GuardianEggShopAd : MonoBehaviour {
	GuardiansDialog guardiansDialog;
	#region unity hook method
	void Awake() {
		guardiansDialog = gameObject.GetComponentInParent<GuardiansDialog>();
	}
	#endregion

	void OpenEggShop() {
		MeldaniaAnalyticsTagManager.TrackEventTheme("open egg shop", guardiansDialog.SelectedTheme);		
		EasyShopDialog.Show(EasyShopType.Egg, () => {
			// The dialog's egg selection after the shop closes decides which analytics event is
			// logged.
			if (guardiansDialog.selectEgg.SelectedItem == null) {
				MeldaniaAnalyticsTagManager.TrackEventTheme("not purchase egg from shop", guardiansDialog.SelectedTheme);		
			} else {
				MeldaniaAnalyticsTagManager.TrackEventTheme("purchased egg from shop", guardiansDialog.SelectedTheme);		
			}
			guardiansDialog.ChangeState(GuardiansDialogState.SelectEgg);
			guardiansDialog.RefreshUI(false);
		});
	}

	void Cancel() {
		guardiansDialog.ChangeState(GuardiansDialogState.Default_Own);
		guardiansDialog.RefreshUI(true);
	}
}
