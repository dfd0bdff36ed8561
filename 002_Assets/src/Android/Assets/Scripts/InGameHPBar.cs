/*
 * Mirrors hpEval every frame. The bar fill follows the lerped HP percent, and the icon switches
 * between ghost and heart, with a sound, only on death and revival transitions. The max-HP icon
 * stays hidden until MaxHPUsed fires.
 */
using UnityEngine;

public class InGameHPBar : MonoBehaviour
{
	public UISprite icon;
	public UISprite frontBar;
	public UISprite maxHpIcon;
	public HitEval hitEval;
	public AudioClip deadSfx;
	public AudioClip reviveSfx;

	/// <summary>
	/// Holds the last state drawn, so each sound plays once per transition and not every frame.
	/// </summary>
	private bool alive = true;

	void Awake ()
	{
		maxHpIcon.gameObject.SetActive (false);
	}

	void Start ()
	{
		hitEval.hpEval.MaxHPUsed += HandleMaxHPUsed;

	}

	void HandleMaxHPUsed (HpEval obj)
	{
		maxHpIcon.gameObject.SetActive (true);

	}

	void Update ()
	{
		frontBar.fillAmount = hitEval.hpEval.hpPercentLerp;

		if (alive && hitEval.hpEval.IsDead) {
			icon.spriteName = "icon_ghost";
			icon.MakePixelPerfect ();
			alive = false;
			GlobalManager.PlaySFX (deadSfx);
		} else if (!alive && !hitEval.hpEval.IsDead) {
			icon.spriteName = "icon_heath";
			icon.MakePixelPerfect ();
			alive = true;
			GlobalManager.PlaySFX (reviveSfx);
		}
	}

	void SetSize ()
	{
	}

	void OnDestroy ()
	{
		hitEval.hpEval.MaxHPUsed -= HandleMaxHPUsed;
	}
}
