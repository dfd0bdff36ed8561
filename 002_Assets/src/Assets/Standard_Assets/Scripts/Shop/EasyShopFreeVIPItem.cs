/*
 * Runs the watch-ads-for-free-VIP widget. Awake suspends ad caching by other incent components and
 * caches a FreeVIP ad. AdCached then shows view progress or the wait time, or retries the cache.
 * Click plays the cached ad and records its start time. AdShowCallback ends the session, counts a
 * view or reports an error, and claims the reward once eligible or caches the next ad.
 * incentAdSession is shared by all these steps. OnDestroy ends the session, destroys any reward
 * dialog and resumes the other components' caching.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EasyShopFreeVIPItem : MonoBehaviour 
{
	public GameObject progressButtonRoot;
	public GameObject messageRoot;
	public GameObject arrowRoot;

	public UILabel messageLabel;
	public UISprite progressSprite;
	public UILabel progressLabel;
	public UILabel rewardText;

	AdNetworkSession incentAdSession;
	IncentAdsFreeVIP incentAdsFreeVIP;
	IncentAdRewardDialog rewardDialog;
	/// <summary>
	/// Each failed cache raises retryCount: failures 1 to 4 retry at once, and the 5th shows the
	/// no-ad message, resets the count and retries after 5 seconds.
	/// </summary>
	const int RETRY_NUM = 5;
	int retryCount = 0;
	DateTime startShowAdTimeStamp;
	/// <summary>
	/// Cleared during retries so "please wait" is not shown again, and set again after each ad
	/// show.
	/// </summary>
	bool showPleaseWaitMsg = true;

	/// <summary>
	/// Filled by SuspendCachingAllOthers in Awake and handed back in OnDestroy so the same
	/// components resume.
	/// </summary>
	List<IncentAdComponent> suspendedOthers = new List<IncentAdComponent>();

	void ShowProgress(int userViewsCount, int maxViewsCount)
	{
		if(progressButtonRoot != null) 
		{	
			progressButtonRoot.SetActive(true);
		}
		
		if(messageRoot != null) 
		{
			messageRoot.SetActive(false);
		}

		progressLabel.text = userViewsCount + "/" + maxViewsCount;
		// Example: 2 of 5 views shows "2/5" and fills the sprite to 0.4.
		progressSprite.fillAmount = (float)userViewsCount/(float)maxViewsCount;
	}
	
	void ShowMessage(string message)
	{
		if(progressButtonRoot != null) 
		{
			progressButtonRoot.SetActive(false);
		}
		
		if(messageRoot != null) 
		{
			messageRoot.SetActive(true);
		}

		messageLabel.text = message;
	}

	void Awake()
	{
		showPleaseWaitMsg = true;
		// Awake runs before Start, so caching has already begun even if Start destroys the object;
		// OnDestroy then ends the session and resumes the others.
		SuspendCachingAllOthers();
		CacheNextAd();
	}

	// Use this for initialization
	void Start () 
	{
		incentAdsFreeVIP = IncentActivity.Instance.Find<IncentAdsFreeVIP>();

		if(incentAdsFreeVIP == null || incentAdsFreeVIP.IsActive == false)
		{
			// Destroying the object triggers OnDestroy, which handles the cleanup.
			GameObject.Destroy(this.gameObject);
			return;
		}
		
		this.rewardDialog = null;
		rewardText.text = Locale.Strings.free + " " + incentAdsFreeVIP.Reward.Value.ToVIPTimeString();
		retryCount = 0;
	}

	void OnDestroy()
	{
		if(rewardDialog != null && rewardDialog.gameObject != null)
		{
			GameObject.Destroy(rewardDialog.gameObject);
		}

		if(incentAdSession != null)
		{
			incentAdSession.EndSession();
			incentAdSession = null;
		}

		ResumeCachingAllOthers();
	}

	void CacheNextAd()
	{
		if(showPleaseWaitMsg)
		{
			ShowMessage(Locale.Strings.pleaseWait);
		}

		// AdCached returns at once when this field is null, so a cache callback that arrives after
		// OnDestroy or AdShowCallback has cleared the session does nothing.
		incentAdSession = AdNetwork.CacheAd(AdLocation.FreeVIP, true, AdCached, true);
	}

	void AdCached()
	{
		if(incentAdSession == null)
		{
			return;
		}

		if (incentAdSession.HasCache())
		{
			if(incentAdsFreeVIP != null) 
			{
				if (incentAdsFreeVIP.IsReadyToPerformNextActivity)
				{
					incentAdsFreeVIP.ShouldTimeReset(false);
					ShowProgress(incentAdsFreeVIP.SignalCounter, incentAdsFreeVIP.SignalMaximum);
					
					if (incentAdsFreeVIP.IsEligibleToGetReward)
					{
						// If enough views are already counted, the reward is claimed as soon as an
						// ad is cached, without another view.
						incentAdsFreeVIP.TryGetReward(GetReward);
					}
				}
				else
				{
					ShowMessage(Locale.Strings.incentAd_availableIn + " " + incentAdsFreeVIP.NextActiveTime());
				} 
			}
		}
		else
		{
			retryCount++;
			// Example: on the 3rd failure retryCount is 3 < 5, so CacheNextAd runs again without
			// the wait message.
			if (retryCount < RETRY_NUM)
			{
				showPleaseWaitMsg = false;
				CacheNextAd();
			}
			else
			{
				ShowMessage(Locale.Strings.incentAd_noAd);
				retryCount = 0;
				showPleaseWaitMsg = false;
				// Invoke looks the method up by its name string, so renaming CacheNextAd breaks
				// this retry without a compile error.
				Invoke("CacheNextAd", 5f);
			}
		}
	}

	void AdShowCallback(bool adCachedOrShown, bool isIncentSuccess, AdNetworkType ad)
	{
		if(incentAdSession != null)
		{
			if(incentAdSession != null)
			{
				incentAdSession.EndSession();
				incentAdSession = null;
			}

			if(incentAdsFreeVIP != null && isIncentSuccess) 
			{
				DateTime now = DateTimeLib.ThapsterTime;
				var diff = now-startShowAdTimeStamp;
				// A success reported under 10 seconds after Click set startShowAdTimeStamp is
				// rejected: an error is shown, no view is counted and a new ad is cached. For
				// example, a callback 4 seconds after the show is rejected.
				if(diff.TotalSeconds < 10)
				{
					if(rewardDialog == null)
					{
						rewardDialog = GlobalManager.instance.CreateIncentAdRewardDialog();
					}
					rewardDialog.SetIncentFail("Error 3535");
					ThemeSong.Unmute();
					showPleaseWaitMsg = true;
					CacheNextAd();
					return;
				}

				MeldaniaAnalyticsTagManager.TrackEventScreenFreeVIPAd(ad, incentAdsFreeVIP);
				// Counts one view, after which eligibility is checked again.
				incentAdsFreeVIP.SignalActivityPerformed();
			
				if (incentAdsFreeVIP.IsEligibleToGetReward)
				{
					ShowProgress(incentAdsFreeVIP.SignalCounter, incentAdsFreeVIP.SignalMaximum);
					incentAdsFreeVIP.TryGetReward(GetReward);
					ThemeSong.Unmute();
					// Returns without calling CacheNextAd, so no new ad is cached after a reward;
					// GetReward shows the wait time instead.
					return;
				}
				else
				{
					string txt = Locale.Strings.incentAd_pleaseWatch;
					// Example: maximum 5 and counter 3 puts "2" in place of XXXXX.
					txt = txt.Replace("XXXXX", (incentAdsFreeVIP.SignalMaximum-incentAdsFreeVIP.SignalCounter).ToString());
					txt = txt.Replace("YYYYY", incentAdsFreeVIP.Reward.Value.ToVIPTimeString());
					MsgBox.OK(Locale.Strings.incentAd_freeVip, txt, null, false);
				}
			}
		else
		{
				if(rewardDialog == null)
				{
					rewardDialog = GlobalManager.instance.CreateIncentAdRewardDialog();
				}
				rewardDialog.SetIncentFail("Error 3535");
			}
		}
		// Reached after a non-rewarding view or a failed show. The music is unmuted and the next
		// ad is cached with the wait message.
		ThemeSong.Unmute();
		
		showPleaseWaitMsg = true;
		CacheNextAd();
	}

	void TryGetReward()
	{
		if (incentAdsFreeVIP != null)
		{
			if(incentAdsFreeVIP.IsEligibleToGetReward)
			{
				incentAdsFreeVIP.TryGetReward(GetReward);
			}
		}
	}

	void GetReward(bool getReward)
	{
		if (getReward)
		{
			MeldaniaAnalyticsTagManager.TrackEventVIPAdFreeDayOrHour(incentAdsFreeVIP);
			
			if (incentAdsFreeVIP != null)
			{
				if(rewardDialog == null)
				{
					rewardDialog = GlobalManager.instance.CreateIncentAdRewardDialog();
				}
				
				// The dialog is created on first use and reused for later rewards or errors until
				// OnDestroy destroys it.
				rewardDialog.SetReward(ConversionAttribute.From(ConversionKey.VIP), incentAdsFreeVIP.Reward.Value);
				
				ShowMessage(Locale.Strings.incentAd_availableIn + " " + incentAdsFreeVIP.NextActiveTime());
			}
		}
	}

	void Click () 
	{
		if (incentAdsFreeVIP != null)
		{
			if(incentAdsFreeVIP.IsReadyToPerformNextActivity)
			{
				if(incentAdSession != null && incentAdSession.HasCache())
				{
					incentAdSession.TryShowCachedAd(AdShowCallback);
					
					// The start time for the 10-second check and the music mute are set only if
					// the session still reports a cached ad after the show call.
					if(incentAdSession.HasCache())
					{
						startShowAdTimeStamp = DateTimeLib.ThapsterTime;
						ThemeSong.Mute();
					}
				}
			}
			else
			{
				// Shown when the activity is not ready, with the time until it is.
				MsgBox.OK(Locale.Strings.incentAd_freeVip, Locale.Strings.incentAd_featureAvailableIn + " " + incentAdsFreeVIP.NextActiveTime(), null, false);
			}
		}
	}

	void SuspendCachingAllOthers()
	{
		IncentAdComponent.SuspendCachingAllOthers(suspendedOthers);
	}

	void ResumeCachingAllOthers()
	{
		IncentAdComponent.ResumeCachingAllOthers(suspendedOthers);
	}
}
