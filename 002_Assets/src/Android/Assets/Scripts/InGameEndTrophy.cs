/*
 * Shows one end-of-play trophy with its sound and, when a guardians manager is set, a sad or happy
 * animation. After 3 seconds it hides the trophy and runs the callback. The checks go in priority
 * order: rank F gives fail, then all-marvelous in Thapster mode, all-perfect outside it,
 * all-combo, and otherwise clear. The all-Thapster branch leaves the guardians alone.
 */
using UnityEngine;

public class InGameEndTrophy : MonoBehaviour
{
	public GuardiansGameplayManager guardiansManager;

	public GameObject animate;
	public GameObject fail;
	public GameObject clear;
	public GameObject allCombo;
	public GameObject allPerfect;
	public GameObject allThapster;

	public AudioClip failSFX;
	public AudioClip clearSFX;
	public AudioClip allComboSFX;
	public AudioClip allPerfectSFX;
	public AudioClip allThapsterSFX;

	private System.Action doneCallback;

	private void Show (GameObject toShow, AudioClip audioToPlay)
	{
		animate.transform.localScale = Vector3.zero;
		animate.SetActive (true);
		toShow.SetActive (true);
		if(audioToPlay != null)
		{

			GlobalManager.PlaySFX (audioToPlay);
		}
	}

	private void Hide ()
	{
		animate.SetActive (false);
	}

	private void DoneCallback ()
	{
		Hide ();
		doneCallback ();
		// Cleared after the call so the same callback is not kept for a later run.
		doneCallback = null;
	}

	public void Show (HitEval hitEval, System.Action doneCallback)
	{
		this.doneCallback = doneCallback;
		// Scheduled by method name as a string, so renaming DoneCallback breaks this without any
		// compile error.
		Invoke ("DoneCallback", 3);
		if (hitEval.record.GetRank(TheGame.IsThapsterMode) == Rank.F)
		{
			
			Show (fail, failSFX);
			if(guardiansManager != null)
			{
				guardiansManager.AnimateSad(true);
			}
		}
		else if(TheGame.IsThapsterMode && hitEval.IsAllMarvelous)
		{
			
			Show (allThapster, allThapsterSFX);
		}
		else if (!TheGame.IsThapsterMode && hitEval.IsAllPerfect)
		{
			
			Show (allPerfect, allPerfectSFX);
			if(guardiansManager != null)
			{
				guardiansManager.AnimateHappy(true);
			}
		}
		else if (hitEval.IsAllCombo)
		{
			
			Show (allCombo, allComboSFX);
			if(guardiansManager != null)
			{
				guardiansManager.AnimateHappy(true);
			}
		}
		else
		{
			
			Show (clear, clearSFX);
			if(guardiansManager != null)
			{
				guardiansManager.AnimateHappy(true);
			}
		}
	}
}
