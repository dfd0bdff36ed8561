/*
 * Finds the parent GuardiansDialog on Awake; Cancel sets that dialog back to Default_Own and
 * refreshes its UI.
 */
using UnityEngine;

public class GuadianSummonAd : MonoBehaviour {
	GuardiansDialog guardiansDialog;

#region unity hook method
	void Awake() {
		guardiansDialog = gameObject.GetComponentInParent<GuardiansDialog>();
	}
#endregion

	void Cancel() {
		guardiansDialog.ChangeState(GuardiansDialogState.Default_Own);
		guardiansDialog.RefreshUI(true);
	}
}
