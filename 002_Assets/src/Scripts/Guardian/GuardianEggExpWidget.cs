/*
 * Shows a theme's egg incubation progress as a percentage label and a bar fill, or blanks both
 * when there is no egg or requirement.
 */
using UnityEngine;

public class GuardianEggExpWidget : MonoBehaviour {
	public UILabel expLabel;
	public UISprite progressSprite;

	public void Setup(Theme theme) {
		if (theme.IncubatingEgg != null && theme.IncubatingEgg.Value.IncubationExpRequirement != null) {
			var progress = (float)theme.IncubationExp / (float)theme.IncubatingEgg.Value.IncubationExpRequirement;
			// The percent format multiplies by 100, so 0.25 shows as Exp 25%.
			expLabel.text = progress.ToString("Exp 0%");
			progressSprite.fillAmount = progress;
		} else {
			expLabel.text = string.Empty;
			progressSprite.fillAmount = 0f;
		}
	}
}
