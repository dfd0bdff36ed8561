/*
 * Shows a progress bar for a set-note group by listening to the static SetNote events. Start shows
 * the bar and resets it to zero. Each evaluation scales the front bar by the group's best combo.
 * Success swaps the background sprite and hides after one second. Fail turns the bar red and hides
 * after one second, or hides at once when no progress was made. Because the events are static, the
 * handlers are added in Start and removed in OnDestroy.
 */
using UnityEngine;

public class InGameSetNoteProgress : MonoBehaviour 
{
	public GameObject root;
	public UISprite backBar;
	public UISprite frontBar;

	public AudioClip sfx_start;
	public AudioClip sfx_fail;
	public AudioClip sfx_success;

	// Use this for initialization
	void Start () 
	{
		root.SetActive(false);
		// The original scale is stored once, so every percent scales from the full width rather
		// than from the last value.
		startFrontBarScale = frontBar.gameObject.transform.localScale;

		SetNote.OnStart += HandleOnStart;
		SetNote.OnFail += HandleOnFail;
		SetNote.OnSuccess += HandleOnSuccess;
		SetNote.OnEval += HandleOnEval;
	}

	Vector3 startFrontBarScale;

	float currentPercent = 0;
	void SetFrontBarScalePercent(float percent)
	{
		currentPercent = percent;
		// Only x is scaled. For example, an original x of 200 at 0.5 gives 100.
		frontBar.gameObject.transform.localScale = new Vector3(startFrontBarScale.x * percent, startFrontBarScale.y, startFrontBarScale.z);
	}

	void Hide()
	{
		root.SetActive(false);
	}

	 void HandleOnStart (SetNote.SetNoteGroup obj)
	{
		frontBar.color = Color.magenta;
		frontBar.gameObject.SetActive(true);
		backBar.spriteName = "setnote_bg";

		root.SetActive(true);
		SetFrontBarScalePercent(0);
	}
	void HandleOnFail (SetNote.SetNoteGroup obj)
	{
		GlobalManager.PlaySFX(sfx_fail);

		// The red bar is only worth showing when some progress exists; at zero the bar is hidden
		// straight away.
		if(currentPercent > 0)
		{
			frontBar.color = Color.red;
			Invoke("Hide", 1);
		}
		else
		{
			Hide();
		}
	}

	void HandleOnSuccess (SetNote.SetNoteGroup obj)
	{
		GlobalManager.PlaySFX(sfx_success);

		frontBar.gameObject.SetActive(false);
		backBar.spriteName = "setnote_full";

		Invoke("Hide", 1);
		
	}

	void HandleOnEval (SetNote.SetNoteGroup obj)
	{
		// The start sound plays only on an evaluation that finds the bar still at zero with no
		// misses or bads so far.
		if(currentPercent == 0 && obj.record.miss == 0 && obj.record.bad == 0)
			GlobalManager.PlaySFX(sfx_start);
		
		// For example, a maxcombo of 3 out of a maxComboCount of 6 fills the bar to 0.5.
		SetFrontBarScalePercent((float)obj.record.maxcombo / (float)obj.maxComboCount);
	}

	void OnDestroy()
	{
		SetNote.OnStart -= HandleOnStart;
		SetNote.OnFail -= HandleOnFail;
		SetNote.OnSuccess -= HandleOnSuccess;
		SetNote.OnEval -= HandleOnEval;
	}
}
