/*
 * Does the same job as InGameActiveItem but with uGUI Image and Text. It looks up the icon by the
 * name "conversion_" + key + "-10" in the global sprite manager. It subscribes to the parent's
 * Triggered event in Set and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameActiveItem_New : MonoBehaviour
{
	public Image sprite;
	public Text left;
	public Text max;
	public TweenScale tweenScale;

	public PowerUp powerUp
	{
		get;
		private set;
	}

	private bool set;

	public void Set (PowerUp powerUp)
	{
		this.powerUp = powerUp;
		// Later calls only replace the stored power-up; the icon, the labels and the subscription
		// stay as the first call set them.
		if (set)
			return;
		set = true;
		sprite.sprite = GlobalManager.instance.GetSpriteManager().GetSprite("conversion_" + powerUp.ConversionKey +"-10");
		if(powerUp is AutoTriggerPowerUp) {
			var t = powerUp as AutoTriggerPowerUp;
			t.parent.Triggered += OnTriggerred;
			UpdateLabels (t);
		} else {
			left.text = string.Empty;
			max.text = string.Empty;
		}
	}

	void OnTriggerred(PowerUp powerUp, EvalJudge before, EvalJudge after, bool isChainEffect)
	{
		// Matched by ConversionKey, so another power-up of the same kind also refreshes this
		// counter.
		if(this.powerUp.ConversionKey == powerUp.ConversionKey && powerUp is AutoTriggerPowerUp) {
			var t = powerUp as AutoTriggerPowerUp;
			UpdateLabels (t);
		}
	}

	void UpdateLabels(AutoTriggerPowerUp t)
	{
		left.text = t.parent.CountTotalTriggersLeft (t).ToString ();
		max.text = "/" + t.parent.CountTotalMaxTriggers (t).ToString ();
		// The tween is optional here, unlike in the older item view.
		if (tweenScale != null)
			UIHelper.ResetTween (tweenScale);
	}

	void OnDestroy()
	{
		if(powerUp is AutoTriggerPowerUp) {
			var t = powerUp as AutoTriggerPowerUp;
			t.parent.Triggered -= OnTriggerred;
		}
	}
}
