using UnityEngine;
using UnityEngine.UI;

// The player's level, the exp toward the next one and what the song just earned (uGUI).
public class ExpAndTCGain_New : MonoBehaviour {
	public Text level;
	public Text expGain;
	public Text tcGain;
	public Image expBar;

	public void Set(ScoreSubmitResponse response) {
		float progress;
		ExpCalculator.CurrentLevelExp(AccountPortal.CurrentAccountExp, out _, out _, out progress);
		level.text = "Lv." + AccountPortal.CurrentAccountLevel;
		expBar.fillAmount = progress;
		expGain.text = "+" + response.expGain.GetValueOrDefault();
		tcGain.text = "+" + response.tcGain.GetValueOrDefault();
	}
}
