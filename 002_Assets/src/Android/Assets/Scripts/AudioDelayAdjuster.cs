/*
 * Keeps the slider and Calibrate.NormalizedAudioDelay in step, and labels the delay in whole
 * milliseconds.
 */
using UnityEngine;

// The in-game audio offset slider (NGUI): the calibrated audio delay, -300 to 300 ms.
public class AudioDelayAdjuster : MonoBehaviour
{
	public UISlider slider;
	public UILabel valueLabel;

	void Awake()
	{
		slider.sliderValue = Calibrate.NormalizedAudioDelay;
		slider.onValueChange += ValueChanged;
		// Called once directly so the label shows the stored value before any change is made.
		ValueChanged(slider.sliderValue);
	}

	void ValueChanged(float value)
	{
		Calibrate.NormalizedAudioDelay = value;
		valueLabel.text = (Calibrate.AudioDelay * 1000f).ToString("0");
	}

	public void SetDefault()
	{
		slider.sliderValue = Calibrate.NormalizedAudioDelay = 0.5f;
		ValueChanged(0.5f);
	}

	void OnDestroy()
	{
		slider.onValueChange -= ValueChanged;
	}
}
