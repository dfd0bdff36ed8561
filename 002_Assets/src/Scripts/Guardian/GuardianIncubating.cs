/*
 * Switches a theme's incubation slot between two looks. With an incubating egg, it shows that egg
 * and its exp widget and disables the collider. Without one, it shows the placeholder egg and the
 * plus sprite and enables the collider.
 */
using UnityEngine;

public class GuardianIncubating : MonoBehaviour {
	public UISprite dummyEgg;
	public GuardianEggWidget guardianEggWidget;
	public GuardianEggExpWidget guardianEggExpWidget;
	public BoxCollider collider;
    public UISprite plusSprite;

	public void Setup(Theme theme){
		if (theme.IncubatingEgg != null) {
			collider.enabled = false;
			plusSprite.gameObject.SetActive(false);
			dummyEgg.gameObject.SetActive(false);
			guardianEggWidget.gameObject.SetActive(true);
			guardianEggExpWidget.gameObject.SetActive(true);
			guardianEggWidget.Set(theme.IncubatingEgg.Value);
			guardianEggExpWidget.Setup(theme);
		} else {
			collider.enabled = true;
			plusSprite.gameObject.SetActive(true);
			dummyEgg.gameObject.SetActive(true);
			guardianEggWidget.gameObject.SetActive(false);
			guardianEggExpWidget.gameObject.SetActive(false);
		}
	}
}
