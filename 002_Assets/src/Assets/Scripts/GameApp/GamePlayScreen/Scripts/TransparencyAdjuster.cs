/*
 * Drives a lane-transparency slider. Each change is written to Options.LaneTransparency and to the
 * GroundScript in the scene, and the label shows the value as a percent. The last value is saved
 * again in OnDestroy.
 */
using UnityEngine;

public class TransparencyAdjuster : MonoBehaviour
{
	const float MIN = 0.0f;

	private GroundScript groundScript;
	public UISlider slider;

	float temp_transparency;

	// Use this for initialization
	void Awake()
	{
		this.groundScript = FindObjectOfType<GroundScript>();
		// 21 steps give values from 0 to 1 in 0.05 increments.
		this.slider.numberOfSteps = 21;
		this.slider.onValueChange += this.TransparencyValueChanged;

		this.temp_transparency = Options.LaneTransparency;
		this.slider.sliderValue = this.temp_transparency;
	}

	public UILabel valueLabel;

	void TransparencyValueChanged(float newValue)
	{
		this.temp_transparency = newValue;
		Options.LaneTransparency = this.temp_transparency;

		var adjustedValue = newValue * 100;

		// Values at or below 0.1 percent show "1"; for example, 0 shows "1" and 0.05 shows "5".
		if (adjustedValue <= 0.1f)
		{
			this.valueLabel.text = 1.ToString("0");
		}
		else
		{
			this.valueLabel.text = adjustedValue.ToString("0");
		}

		// Mathf.Max with MIN keeps the value at zero or above.
		this.groundScript.SetLaneTransparency(Mathf.Max(MIN, newValue));
	}

	public void SetDefault()
	{
		// Resets the option, the slider, the cached value and the lanes to fully opaque.
		Options.LaneTransparency = 1.0f;

		slider.sliderValue = 1.0f;
		this.temp_transparency = 1.0f;
		this.groundScript.SetLaneTransparency(1.0f);
	}

	void OnDestroy()
	{
		this.slider.onValueChange -= this.TransparencyValueChanged;

		Options.LaneTransparency = this.temp_transparency;
	}
}
