/*
 * Switches the use button among three states. It can be shown and clickable with the select label,
 * hidden entirely while the theme is in use, or shown with its collider off and the VIP label so
 * that it cannot be clicked.
 */
using UnityEngine;

public class GuardiansDialogUseButton : MonoBehaviour
{
	public UILabel useLabel;
	public BoxCollider buttonCollider;
    public GameObject checkSprite;

    public void EnableButton() {
        gameObject.SetActive(true);
        buttonCollider.enabled = true;
        checkSprite.SetActive(false);
		useLabel.text = Locale.Strings.GuardianDialog_selectBand;
    }

    public void DisableButton_Using() {
		gameObject.SetActive(false);
    }

    public void DisableButton_NoVIP() {
        gameObject.SetActive(true);
        buttonCollider.enabled = false;
		checkSprite.SetActive(false);
		useLabel.text = Locale.Strings.GuardianDialog_freeVIP;
    }
}
