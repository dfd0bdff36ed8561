/*
 * uGUI options popup for lane transparency, audio offset, game speed, YouTube quality, sound
 * effects and the non-Wi-Fi alert. Changes go straight to Options, Calibrate and the LineGameVis
 * speed controller. OnEnable loads the current values and plays the open tween; ClosePopup plays
 * it backward, and AnimationDone deactivates the popup on the closing pass. Holding a touch hides
 * the panel and fades the popup, and after release a one-second delay passes before it fades back.
 * Awake subscribes SpeedChanged to the speed controller, and OnDestroy removes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InGameOption_New : MonoBehaviour
{

	public Text multiplier;

	public Slider gameSpeed_Slider;
	public GameObject[] speedStepLines;
	/// <summary>
	/// Slider step s selects speed[s + 1], so step 0 gives 1.0 and step 2 gives 2.0.
	/// </summary>
	float[] speed = new float[]{0.5f,1f,1.5f,2f,2.5f,3f,3.5f,4f,4.5f,5f };

	public Text videoQuality;
	public Slider videoQuality_Slider;
	/// <summary>
	/// The slider value indexes this array, and the chosen name is stored in
	/// Options.PreferredYoutubeQuality.
	/// </summary>
	string[] qualityType = new string[] { "144p", "240p", "360p", "720p" };
	public GameObject[] videoStepLines;

	public Text laneTranparency;
	public Slider laneTranparency_Slider;

	public Text audioOffset;
	public Slider audioOffset_Slider;

	public Toggle sfx_toggle;
	public Toggle wifi_toggle;

	public LineGameVis lineGame;

	public TweenScale tween;
	public GameObject optionPanel;

	public Image blocker;
	public Image popupPanel;

	public Text gameSpeedText;
	public Text videoQualityText;

	public GameObject youtubeResolution;

	GroundScript groundScript;

	/// <summary>
	/// Tells AnimationDone which direction the tween just finished.
	/// </summary>
	bool isOpening = true;
	bool isTouchingDown = false;

	/// <summary>
	/// Seconds left before the popup fades back after release; it is set to 1 on touch down.
	/// </summary>
	float touchUpDelay = 0f;


	void OnEnable()
	{
		HardwareBack.Register(ClosePopup, -6);

		tween.Play (true);
		groundScript = FindObjectOfType<GroundScript>();
		laneTranparency_Slider.value = Options.LaneTransparency;
		audioOffset_Slider.value = Calibrate.NormalizedAudioDelay;
		wifi_toggle.isOn = Options.NonWifiAlert;
		sfx_toggle.isOn = Options.AudioEffect;
		gameSpeed_Slider.value = (float)SpeedSliderStep(lineGame.speedMultiplier.CurrentSpeed);

		// The current speed becomes a slider step and is reapplied, which sets the controller to
		// speed[step + 1] and redraws the step lines.
		SetGameSpeedSlider ((float)SpeedSliderStep (lineGame.speedMultiplier.CurrentSpeed));

		// A preferred quality not in the list leaves the slider where it was.
		for (int i = 0; i < qualityType.Length; i++) {
			if (qualityType [i] == Options.PreferredYoutubeQuality) {
				videoQuality_Slider.value = i;
			}
		}
	}

	void OnDisable()
	{
		HardwareBack.Unregister(ClosePopup);
	}

	public void OnTouchDown(BaseEventData data)
	{
		optionPanel.SetActive (false);
		Color c = blocker.color;
		blocker.color = new Color (c.r, c.g, c.b, 0);
		isTouchingDown = true;
		touchUpDelay = 1;
	}

	public void OnTouchUp(BaseEventData data)
	{
		isTouchingDown = false;
	}

	void Update()
	{
		// While the delay is positive, alpha eases 15% per frame toward 0.3, so 1 becomes 0.895 on
		// the first frame. This rate depends on frame rate.
		if (touchUpDelay > 0) {
			float a = Mathf.Lerp (popupPanel.color.a, 0.3f, (1 - 0.85f));
			popupPanel.color = new Color (1, 1, 1, a);

		}

		if (!isTouchingDown) {
			// The countdown runs only after release. Once it passes below zero, the popup eases
			// back to full alpha and the blocker returns to 0.7.
			if (touchUpDelay >= 0f) {
				touchUpDelay -= Time.deltaTime;

			} else {
				float a = Mathf.Lerp (popupPanel.color.a, 1f, (1 - 0.85f));
				popupPanel.color = new Color (1, 1, 1, a);
				Color c = blocker.color;
				blocker.color = new Color (c.r, c.g, c.b, 0.7f);
			}
		}
	}

	public void ClosePopup()
	{
		optionPanel.SetActive (true);
		// Cleared so that the end of the reverse tween deactivates the popup.
		isOpening = false;
		tween.Play (false);
	}

	void Awake()
	{
		lineGame.speedMultiplier.RegisterListener(SpeedChanged);
		string youtubeVideoID = ProductsTable.Instance.GetBackgroundYouTubeVideoId(TheGame.LevelId);
		if (string.IsNullOrEmpty(youtubeVideoID))
		{
			youtubeResolution.SetActive (false);
		} else
		{
			youtubeResolution.SetActive (true);
		}
	}

	/// <summary>
	/// Rounds to one decimal in invariant culture, then maps the text to a step. For example, 2.04
	/// becomes "2.0", which is step 2 and maps back to speed[3] = 2.0. The values 0.5 and 1.0 share
	/// step 0, 4.0 to 5.0 share step 6, and anything else falls to 0.
	/// </summary>
	int SpeedSliderStep(float speed)
	{
		string s = speed.ToString ("0.0", System.Globalization.CultureInfo.InvariantCulture);

		switch (s) {
		case "0.5":
		case "1.0":
			return 0;
		case "1.5":
			return 1;
		case "2.0":
			return 2;
		case "2.5":
			return 3;
		case "3.0":
			return 4;
		case "3.5":
			return 5;
		case "4.0":
		case "4.5":
		case "5.0":
			return 6;
		default :
			return 0;
		}
	}

	public void SetDefault()
	{
		laneTranparency_Slider.value = 1;
		// The delay is zeroed before the slider reads the normalized value, so the slider shows
		// zero offset. Quality step 1 is "240p".
		Calibrate.AudioDelay = 0f;
		audioOffset_Slider.value = Calibrate.NormalizedAudioDelay;
		wifi_toggle.isOn = true;
		sfx_toggle.isOn = false;
		videoQuality_Slider.value = 1f;
		gameSpeed_Slider.value = (float)SpeedSliderStep(TheGame.GetDefaultSpeedMultiplier (TheGame.Difficulty));

	}

	void OnDestroy()
	{
		if (lineGame != null && this.gameObject != null) 
			lineGame.speedMultiplier.UnRegisterListener (SpeedChanged);
	}

	public void AdjustLaneTranparency(float value)
	{
		// A value of 0.45 shows as "45%".
		laneTranparency.text = (value * 100).ToString ("0")+"%";
		Options.LaneTransparency = value;
		groundScript.SetLaneTransparency(value);
	}

	public void AudioOffsetChange(float value)
	{
		Calibrate.NormalizedAudioDelay = value;
		audioOffset.text = (Calibrate.AudioDelay * 1000).ToString("0");
	}

	public void AudioOffsetMinus()
	{
		// Each button press moves the audio offset slider by 1/600 of its range.
		float value = 1f/((float)600);
		audioOffset_Slider.value -= value;
	}
	public void AudioOffsetPlus()
	{
		float value = 1f/((float)600);
		audioOffset_Slider.value += value;
	}

	public void SetGameSpeedSlider(float value)
	{
		// The value is truncated, then offset by one into the speed table.
		lineGame.speedMultiplier.SetUp(SpeedMultiplierController.SpeedMultiplierSet.OneToFour,speed[(int)value+1]);
		SetLineStep(speedStepLines,(int)value);
	}

	public void SetVideoQuailitySlider(float value)
	{
		string quality = qualityType [(int)value];
		videoQuality.text = quality;
		Options.PreferredYoutubeQuality = quality;
		SetLineStep(videoStepLines,(int)value);

		if (videoQualityText != null) {
			videoQualityText.text = videoQuality.text;
		}
	}

	public void SetLineStep(GameObject[] list, int value)
	{
		// Deactivates only the line at index value − 1; for value 3, list[2] is hidden. Value 0
		// gives −1, so every line stays active.
		int n = (int)value - 1;
		for (int i = 0; i < list.Length; i++) {
			list [i].SetActive (i != n);
		}
	}

	void SpeedChanged(float oldSpeed, float newSpeed, bool isFixed)
	{
		string tempSpeed = newSpeed.ToString ("0.0#");
		multiplier.text="x "+newSpeed.ToString("0.0#");

		gameSpeed_Slider.interactable = !isFixed;

		Debug.Log ("Callback New Speed : "+newSpeed.ToString ("0.0"));
		// The external speed label is updated only when the speed isn't fixed.
		if (gameSpeedText != null && isFixed == false) {
			gameSpeedText.text = multiplier.text;
		}
	}

	public void WifiAlertToggle(bool isOn)
	{
		Options.NonWifiAlert = isOn;
	}

	public void AudioEffectToggle(bool isOn)
	{
		Options.AudioEffect = isOn;
	}

	/// <summary>
	/// Alternates on each call. After an opening pass it only clears isOpening; after a closing
	/// pass it deactivates the popup and sets isOpening again for the next open.
	/// </summary>
	void AnimationDone()
	{
		if (isOpening)
		{
			isOpening = false;
		}
		else
		{
			gameObject.SetActive (false);
			isOpening = true;
		}
	}
}
