using UnityEngine;
using UnityEngine.UI;

// The player's level, the exp toward the next one and what the song just earned (uGUI).
public class ExpAndTCGain_New : MonoBehaviour {
	public Text level;
	public Text expGain;
	public Text tcGain;
	public Image expBar;

	public void Set(ScoreSubmitResponse response) {
		int current, next;
		float progress;
		ExpCalculator.CurrentLevelExp(AccountPortal.CurrentAccountExp, out current, out next, out progress);
		level.text = "Lv." + AccountPortal.CurrentAccountLevel;
		expBar.fillAmount = progress;
		expGain.text = "+" + response.expGain.GetValueOrDefault();
		tcGain.text = "+" + response.tcGain.GetValueOrDefault();
	}
}
