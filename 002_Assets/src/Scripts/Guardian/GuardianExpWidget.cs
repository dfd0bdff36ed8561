/*
 * Shows a guardian instance's level text and stretches its exp bar horizontally to the instance's
 * ExpProgress.
 */
using UnityEngine;

public class GuardianExpWidget : MonoBehaviour {
	public UILabel levelLabel;
	public UISprite progressSprite;
	public UIStretch expBarStretch;

	public void Set(GuardianInstance guardianInstance) {
		// Level 3 gives "Lv 3 "; a maxed instance shows "Max ".
		levelLabel.text = guardianInstance.IsLevelMaxed ? "Max " : "Lv " + guardianInstance.Level + " ";
		// Falls back to a UIStretch on the progress sprite; without one the bar is left unchanged.
		if (expBarStretch == null) {
			expBarStretch = progressSprite.gameObject.GetComponent<UIStretch>();
		}
		if(expBarStretch != null) {
			expBarStretch.relativeSize = new Vector2(guardianInstance.ExpProgress, 1f);
		}
	}
}
