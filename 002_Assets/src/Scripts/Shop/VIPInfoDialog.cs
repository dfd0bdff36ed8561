/*
 * Show opens at most one dialog at a time. It creates the dialog through GlobalManager, sets the
 * caption and benefit labels and tracks the screen. GetCall and CancelCall both close it, and
 * GetCall then opens the VIP shop. OnDestroy unregisters the back handler and frees the slot.
 */
using UnityEngine;

// The VIP pass offer: why VIP is needed here (the caption) and its benefits; Get opens the VIP shop.
public class VIPInfoDialog : MonoBehaviour
{
	public enum VIPInfoDialogCaption
	{
		Default,
		HDVideo,
		ExclusiveContents,
		PremiumSong
	}

	public UILabel captionLabel;
	public UILabel benefitsLabel;

	static VIPInfoDialog _instance;

	// source names the place that asked (for the analytics).
	public static VIPInfoDialog Show(VIPInfoDialogCaption caption, string source)
	{
		// A dialog is already open, so nothing new is created and the caller gets null.
		if (_instance != null)
		{
			return null;
		}
		_instance = GlobalManager.instance.CreateVIPInfoDialog();
		_instance.SetCaption(caption);
		MeldaniaAnalyticsTagManager.TrackScreenVIPInfo(source);
		return _instance;
	}

	void Awake()
	{
		// CancelCall stays registered with HardwareBack for the dialog's lifetime.
		HardwareBack.Register(CancelCall, -3);
	}

	void OnDestroy()
	{
		HardwareBack.Unregister(CancelCall);
		// Only the dialog held in the slot clears it.
		if (_instance == this)
		{
			_instance = null;
		}
	}

	void SetCaption(VIPInfoDialogCaption caption)
	{
		switch (caption)
		{
			case VIPInfoDialogCaption.HDVideo: captionLabel.text = Locale.Strings.hiDefVIP; break;
			case VIPInfoDialogCaption.ExclusiveContents: captionLabel.text = Locale.Strings.exclusiveContentsVIP; break;
			case VIPInfoDialogCaption.PremiumSong: captionLabel.text = Locale.Strings.premiumSongVIP; break;
			// Default, and any other value, shows the generic VIP caption.
			default: captionLabel.text = Locale.Strings.ThapsterVIP; break;
		}
		benefitsLabel.text = Locale.Strings.VIPBenefit
			+ "\n" + Locale.Strings.VIPBenefit_noAds
			+ "\n" + Locale.Strings.VIPBenefit_hiDef
			+ "\n" + Locale.Strings.VIPBenefit_exclusiveContents
			+ "\n" + Locale.Strings.VIPBenefit_server;
	}

	void GetCall()
	{
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		MeldaniaAnalyticsTagManager.TrackEventScreenVIPInfoGet();
		Destroy(gameObject);
		EasyShopDialog.Show(EasyShopType.VIP);
	}

	void CancelCall()
	{
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
		MeldaniaAnalyticsTagManager.TrackEventScreenVIPInfoCancel();
		Destroy(gameObject);
	}
}
