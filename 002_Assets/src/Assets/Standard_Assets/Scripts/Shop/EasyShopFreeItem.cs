/*
 * Shows one free-reward activity as a shop row. Set stores the activity, fills in its sprite and
 * name, then calls UpdateUI, which shows either the get button or the "available in" label and
 * time. Call either claims the reward, opening a reward dialog and refreshing on success, or shows
 * the wait time in a message box.
 */
using UnityEngine;

public class EasyShopFreeItem : MonoBehaviour 
{
	public CurrencySprite rewardSprite;
	public UILabel freeLabel;
	public UILabel getLabel;
	public GameObject getButton;
	public UILabel availableAgainLabel;
	public UILabel nameLabel;

	/// <summary>
	/// Must be assigned through Set before UpdateUI or Call runs, since both read it without a null
	/// check.
	/// </summary>
	IncentActivityBase activity;

	public void Set(IncentActivityBase activity)
	{
		this.activity = activity;
		this.rewardSprite.Set(activity.Reward.ConversionAttribute);
		nameLabel.text = activity.Reward.ConversionAttribute.DisplayName;
		UpdateUI();
	}

	void UpdateUI()
	{
		if(activity.IsEligibleToGetReward)
		{
			getButton.SetActive(true);
			availableAgainLabel.gameObject.SetActive(false);
			freeLabel.gameObject.SetActive(false);
		}
		else
		{
			getButton.SetActive(false);
			availableAgainLabel.gameObject.SetActive(true);
			freeLabel.gameObject.SetActive(true);
			availableAgainLabel.text = Locale.Strings.incentAd_availableIn + " " + activity.NextActiveTime();
		}
	}

	private void Call()
	{
		if(activity.IsEligibleToGetReward)
		{
			activity.TryGetReward((success) =>
			{
				if(success)
				{
					IncentAdRewardDialog dialog = GlobalManager.instance.CreateIncentAdRewardDialog();
					dialog.HideHeader();
					dialog.SetReward(activity.Reward.ConversionAttribute, activity.Reward.Value);
					// Refreshes the UI after the claim, which normally swaps the button for the
					// countdown.
					UpdateUI();
				}
			});
		}
		else
		{
			// UpdateUI is passed as the OK callback, so closing the box refreshes the row with the
			// current eligibility.
			MsgBox.OK("Free " + activity.Reward.ConversionAttribute.DisplayName, Locale.Strings.incentAd_featureAvailableIn + " " + activity.NextActiveTime(),
				UpdateUI, true, null, null, TextAlignment.Left);
		}
	}
}
