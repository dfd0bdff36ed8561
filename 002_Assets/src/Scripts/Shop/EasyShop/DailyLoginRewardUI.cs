/*
 * Sets up one reward slot on the dial: it turns the slot into place and shows either the reward
 * received or the reward planned for that day.
 */
using UnityEngine;

public class DailyLoginRewardUI : MonoBehaviour 
{
	public UISprite sprite;
	public UILabel valueLabel;
	public UILabel outerLabel;
	public GameObject centerJoint;
	public GameObject objectJoint;
	
	public CurrencySprite currencySprite;
	
	public void Setup(ref DailyLoginCheckInMeta checkInMeta, ref DailyLoginRewardMeta rewardMeta, int todayDateIndex)
	{
		// Slot 2 gives -12.5 - 51.43 = -63.93 degrees, and the inner joint turns back by the same
		// amount.
		float rotZ = -12.5f - (25.714285f * rewardMeta.expectedDateIndex);
		centerJoint.transform.Rotate(0, 0, rotZ);
		objectJoint.transform.Rotate(0, 0, -rotZ);
		
		if(checkInMeta.account_isCheckedIn)
		{
			currencySprite.Set(checkInMeta.conversionAttribute);
			valueLabel.text = checkInMeta.conversionAttribute.conversionKey == ConversionKey.VIP ? VIPHelper.ToVIPTimeString(checkInMeta.value) : checkInMeta.value.ToString();
			outerLabel.text = Locale.Strings.DailyLogInDialog_ReceivedHeader;
		}
		else
		{
			currencySprite.Set(rewardMeta.conversionAttribute);
			valueLabel.text = rewardMeta.conversionAttribute.conversionKey == ConversionKey.VIP ? VIPHelper.ToVIPTimeString(rewardMeta.value) : rewardMeta.value.ToString();
            // The tomorrow header appears only on the slot one day from the recent check-in, and
            // not when today is the last slot, index 6.
            outerLabel.text = (checkInMeta.daysAwayFromRecentCheckIn == 1 && todayDateIndex < 6)? Locale.Strings.DailyLogInDialog_TomorrowHeader : string.Empty;
		}
	}
}
