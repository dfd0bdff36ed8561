/*
 * Wraps a SpeedMultiplierController that Awake builds over the one-to-four set, starting from
 * TheGame.Speed_Multiplier, and copies every speed change into the labels. Fix and UnFix lock and
 * release the speed with grayed or normal arrows, and Apply passes the choice to the controller.
 */
using UnityEngine;

public class PreGameSpeedAdjuster : MonoBehaviour 
{
	public UILabel  label;
	public UISprite leftSprite;
	public UISprite rightSprite;
    public UILabel labelOption;

    private SpeedMultiplierController speedMultiplierController;

	private void Awake()
	{
		speedMultiplierController = new SpeedMultiplierController(false);
		speedMultiplierController.RegisterListener(SpeedChangedHandler);
		speedMultiplierController.SetUp(SpeedMultiplierController.SpeedMultiplierSet.OneToFour, TheGame.Speed_Multiplier);
	}

	private void OnDestroy()
	{
		speedMultiplierController.UnRegisterListener(SpeedChangedHandler);
	}

	/// <summary>
	/// The "0.0#" format keeps one or two decimals: 1.5 shows "x 1.5", 2 shows "x 2.0" and 1.25
	/// shows "x 1.25". labelOption is optional.
	/// </summary>
	private void SpeedChangedHandler(float oldSpeed, float newSpeed, bool isFixed)
	{
		label.text = "x " + newSpeed.ToString("0.0#");
        if (labelOption != null)
        {
            labelOption.text = "x " + newSpeed.ToString("0.0#");
        }
	}

	public void Fix(float speed)
	{
		speedMultiplierController.FixSpeed(speed);

		leftSprite.spriteName = "ic_up_gray";
		rightSprite.spriteName = "ic_up_gray";
		label.color = new Color(1, 1, 1, 0.6f);
	}

	public void UnFix()
	{
		speedMultiplierController.UnfixSpeed();

		leftSprite.spriteName = "ic_up";
		rightSprite.spriteName = "ic_up";
		label.color = new Color(1, 1, 1, 1);
	}

	public void Apply()
	{
		speedMultiplierController.Apply();
	}

	private void LeftCallback()
	{
        MeldaniaAnalyticsTagManager.TrackEventPreGameChangeSpeed("down");
        speedMultiplierController.SpeedDown();
	}

	private void RightCallback()
	{
        MeldaniaAnalyticsTagManager.TrackEventPreGameChangeSpeed("up");
        speedMultiplierController.SpeedUp();
	}
}
