/*
 * Draws a level label, a percent label and a stretch bar for an exp value, and animates them from
 * one exp amount to another. The owner passes three callbacks to Setup: one maps exp to a level,
 * one gives the exp span of a level and one gives the exp at which a level starts. That lets the
 * same bar serve eggs, guardians and the player. Setup draws the start value, and PlayAnimation
 * starts a countdown that Update turns into an interpolated exp each frame.
 */
using UnityEngine;

public class PostGameDialogExpBar : MonoBehaviour
{
	public UILabel lvLabel;
	public GameObject scaler;
	public UISprite forebar;
	public UILabel percentLabel;
	public UIStretch forebarStretch;

	private string levelStringFormat;
	private string percentStringFormat;
	private string maxString;
	private int expFrom;
	private int expTo;
	private int maxLevel;
	private ExpToLevelProvider expToLevel;
	private ExpOfLevelProvider expOfLevel;
	private MinExpForLevelProvider minExpForLevel;

	private float totalAnimationTime;
	private float animationTime;

	public void Setup (int expFrom, int expTo, 
		ExpToLevelProvider expToLevel, 
		ExpOfLevelProvider expOfLevel, 
		MinExpForLevelProvider minExpForLevel, 
		int maxLevel,
		string levelStringFormat = "Lv.0 ",
		string percentStringFormat = "0%",
		string maxString = "Max")
	{
		this.levelStringFormat = levelStringFormat;
		this.percentStringFormat = percentStringFormat;
		this.maxString = maxString;
		this.expFrom = expFrom;
		this.expTo = expTo;
		this.maxLevel = maxLevel;
		this.expToLevel = expToLevel;
		this.expOfLevel = expOfLevel;
		this.minExpForLevel = minExpForLevel;

		UpdateLabels (expFrom);
	}

	private void UpdateLabels(int exp)
	{
		int currentLevel = expToLevel (exp);
		UpdateLevelLabel (currentLevel);

		int expPerLevel = expOfLevel (currentLevel);
		int minExpForCurrentLevel = minExpForLevel (currentLevel);
		// Share of the current level already earned, floored at 0.1 so the bar never looks empty.
		// Example: a level that starts at 100 with 100 exp per level gives 0.5 at exp 150, which
		// the "0%" format shows as 50%.
		float percent = Mathf.Max (0.1f, ((float)(exp - minExpForCurrentLevel) / (float)expPerLevel));
		UpdatePercentLabel (currentLevel, percent);

		forebarStretch.relativeSize = new Vector2 (currentLevel == maxLevel ? 1.0f : percent, 1.0f);
	}

	private void UpdateLevelLabel(int level)
	{
		lvLabel.text = level.ToString (levelStringFormat);
	}

	private void UpdatePercentLabel(int currentLevel, float percent)
	{
		if (currentLevel == maxLevel) {
			percentLabel.text = maxString;
		} else {
			percentLabel.text = percent.ToString (percentStringFormat);
		}
	}

	public void PlayAnimation(float totalAnimationTime)
	{
		percentLabel.enabled = true;
		// A zero or negative time leaves the bar at its start value, because Update only runs
		// while time remains.
		animationTime = totalAnimationTime;
		this.totalAnimationTime = totalAnimationTime;
	}

	private void Update()
	{
		// Example: with a total of 1.2s and 0.3s left, rate is 0.75, so a run from 100 to 200
		// shows 175. The clamp to zero makes the last frame land exactly on expTo.
		if (animationTime > 0) {
			animationTime -= Time.deltaTime;
			if (animationTime < 0) {
				animationTime = 0;
			}
			float rate = 1.0f - (animationTime / totalAnimationTime);
			int exp = Mathf.RoundToInt (Mathf.Lerp (expFrom, expTo, rate));
			UpdateLabels (exp);
		}
	}

	public delegate int ExpToLevelProvider(int exp);
	public delegate int ExpOfLevelProvider (int level);
	public delegate int MinExpForLevelProvider(int level);
}
