using UnityEngine;
using System;

// Back button of a screen (also the device's back key): goes to the scene named by screen unless allowFilter refuses.
// allowFilter is told whether the device's back key was pressed.
public class BackButton : MonoBehaviour
{
	public string screen;
	public Func<bool, bool> allowFilter;

	void OnEnable()
	{
		HardwareBack.Register(HardwareBackCall);
	}

	void OnDisable()
	{
		HardwareBack.Unregister(HardwareBackCall);
	}

	void OnClick()
	{
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
		Back(false);
	}

	void HardwareBackCall()
	{
		Back(true);
	}

	public void BackCall()
	{
		Back(false);
	}

	void Back(bool hardwareBack)
	{
		if (allowFilter != null && !allowFilter(hardwareBack))
		{
			return;
		}
		UnityEngine.SceneManagement.SceneManager.LoadScene(screen);
	}
}
