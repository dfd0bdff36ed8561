/*
 * In-game options panel with localized labels and an audio-effect checkbox bound to
 * Options.AudioEffect. The defaults button resets the checkbox and both adjusters. Done or
 * hardware back destroys the panel and then runs the close action.
 */
using UnityEngine;
using System;

public class InGameOption : MonoBehaviour
{
	public UICheckbox audioEffectCheckbox;
	public AudioDelayAdjuster audioDelayAdjuster;
	public UILabel label_SetDefault;
	public UILabel label_Resume;
	public UILabel audioOffset;
	public UILabel audioMs;
	public UILabel audioEffect;
	public TransparencyAdjuster transparencyAdjuster;

	private Action onClose;

	void Awake ()
	{
		// Hardware back acts like Done; the registration is removed in OnDestroy.
		HardwareBack.Register (Done_Clicked, -1);
		label_SetDefault.text = Locale.Strings.ingameSetDefault;
		label_Resume.text = Locale.Strings.ingameResume;
	}

	void Start ()
	{
		audioEffectCheckbox.isChecked = Options.AudioEffect;
		audioOffset.text = Locale.Strings.audioOffset;
		audioMs.text = Locale.Strings.audioMs;
		audioEffect.text = Locale.Strings.audioEffects;
	}

	void CheckEvent_audioEffect (bool isChecked)
	{
		Options.AudioEffect = isChecked;
	}

	void Done_Clicked ()
	{
		// The close action is cleared after it runs, so it fires at most once.
		DestroyImmediate (gameObject);
		if (onClose != null) {
			onClose ();
			onClose = null;
		}
	}

	void Default_Clicked ()
	{
		// The default resets the checkbox's state; CheckEvent_audioEffect is what writes it to
		// Options.
		audioEffectCheckbox.isChecked = false;
		audioDelayAdjuster.SetDefault ();
		transparencyAdjuster.SetDefault ();
	}

	public void SetOnCloseAction (Action onClose)
	{
		this.onClose = onClose;
	}

	void OnDestroy ()
	{
		HardwareBack.Unregister (Done_Clicked);
	}
}
