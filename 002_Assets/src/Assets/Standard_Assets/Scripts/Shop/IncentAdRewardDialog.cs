/*
 * It is filled in by SetReward for an ad that counted, or by SetIncentFail otherwise, and
 * HideHeader can drop the header. The hardware back key runs Close, which plays the back sound and
 * destroys the dialog.
 */
using UnityEngine;

// Tells the reward of a watched rewarded ad (or that the ad did not count); the button closes it.
public class IncentAdRewardDialog : MonoBehaviour
{
	public GameObject header;
	public UILabel headerLabel;
	public UILabel messageLabel;
	public UILabel buttonLabel;
	public GameObject rewardRoot;
	public CurrencySprite rewardSprite;
	public UILabel rewardAmountLabel;

	void Awake()
	{
		HardwareBack.Register(Close, -3);
	}

	void OnDestroy()
	{
		HardwareBack.Unregister(Close);
	}

	public void HideHeader()
	{
		header.SetActive(false);
	}

	public void SetReward(ConversionAttribute conversionAttribute, int value)
	{
		headerLabel.text = Locale.Strings.IncentAdReward_receiveHeader;
		buttonLabel.text = Locale.Strings.IncentAdReward_receiveButton;
		// Cleared because the reward row carries the amount instead.
		messageLabel.text = string.Empty;
		rewardRoot.SetActive(true);
		rewardSprite.Set(conversionAttribute);
		// VIP rewards read as a time through VIPHelper; any other reward reads as a grouped
		// number, so 1500 becomes "+1,500" under an English culture.
		rewardAmountLabel.text = "+" + (conversionAttribute.conversionKey == ConversionKey.VIP ? VIPHelper.ToVIPTimeString(value) : value.ToString("n0"));
	}

	public void SetIncentFail(string message)
	{
		buttonLabel.text = Locale.Strings.IncentAdReward_notFinishButton;
		messageLabel.text = message;
		// The header text is left as the prefab or an earlier call set it.
		rewardRoot.SetActive(false);
	}

	void Close()
	{
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
		Destroy(gameObject);
	}
}
