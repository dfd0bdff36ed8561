/*
 * A shop tile that lets the player watch rewarded ads to earn free VIP time. Awake suspends ad
 * caching by other incentive components, and OnDestroy resumes it. Start finds the free-VIP
 * activity, destroys or hides the tile when that activity is missing, inactive or has no maximum,
 * and then requests an ad. AdCached either enables the watch button or shows a wait message, and
 * it retries failed caching. Click shows the cached ad and records the start time. AdShowCallback
 * rejects views shorter than 10 seconds, counts valid views and claims the reward through
 * GetReward once the player is eligible.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ShopFreeVIPItemNewUI : MonoBehaviour
{
	public GameObject messageRoot;
	public GameObject buttonRoot;
	public Text messageLabel;
	public Text progressLabel;
	public Text rewardText;

	/// <summary>
	/// Holds the current cached-ad session, or null when there is none. It is ended and cleared
	/// after a show and in OnDestroy.
	/// </summary>
	AdNetworkSession incentAdSession;
	IncentAdsFreeVIP incentAdsFreeVIP;
	const int RETRY_NUM = 5;
	/// <summary>
	/// Counts failed caching attempts against RETRY_NUM. Failures 1 to 4 re-request at once. On the
	/// fifth, 5 &lt; 5 is false, so the no-ad message appears, the counter resets and the next
	/// request is delayed 5 s.
	/// </summary>
	int retryCount = 0;
	/// <summary>
	/// Set in Click only if the session still reports a cache after the show call. AdShowCallback
	/// measures the view length from it.
	/// </summary>
	DateTime startShowAdTimeStamp;
	/// <summary>
	/// When true, the next CacheNextAd puts up the please-wait message. Silent retries set it to
	/// false so the current message stays.
	/// </summary>
	bool showPleaseWaitMsg = true;
	/// <summary>
	/// Filled by the suspend call in Awake and handed back to the resume call in OnDestroy, so both
	/// calls work on the same list.
	/// </summary>
	List<IncentAdComponent> suspendedOthers = new List<IncentAdComponent>();

	private void ShowProgress(int userViewsCount, int maxViewsCount)
	{
		progressLabel.text = userViewsCount + "/" + maxViewsCount;
	}

	private void ShowMessage(string message)
	{
		if (buttonRoot != null)
		{
			buttonRoot.SetActive(false);
		}
		if (messageRoot != null)
		{
			messageRoot.SetActive(true);
		}
		messageLabel.text = message;
	}

	void Awake()
	{
		showPleaseWaitMsg = true;
		messageLabel.text = Locale.Strings.pleaseWait;
		SuspendCachingAllOthers();
	}

	void Start()
	{
		incentAdsFreeVIP = IncentActivity.Instance.Find<IncentAdsFreeVIP>();
		if (incentAdsFreeVIP == null || incentAdsFreeVIP.IsActive == false)
		{
			Destroy(gameObject);
			return;
		}

		// With a maximum of zero the tile is only deactivated, not destroyed, so OnDestroy and the
		// caching resume do not run here.
		if (incentAdsFreeVIP.SignalMaximum == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		ShowProgress(incentAdsFreeVIP.SignalCounter, incentAdsFreeVIP.SignalMaximum);
		rewardText.text = Locale.Strings.free + " " + VIPHelper.ToVIPTimeString(incentAdsFreeVIP.Reward.Value);

		retryCount = 0;
		CacheNextAd();
	}

	void OnDestroy()
	{
		if (incentAdSession != null)
		{
            incentAdSession.EndSession();
            incentAdSession = null;
        }

		ResumeCachingAllOthers();
	}

	void CacheNextAd()
	{
		if (showPleaseWaitMsg)
		{
			ShowMessage(Locale.Strings.pleaseWait);
		}			

		// Stores the session so that AdCached can check it. If the session has been cleared,
		// AdCached returns without retrying.
		incentAdSession = AdNetwork.CacheAd(AdLocation.FreeVIP, true, AdCached, true);
	}

	void AdCached()
	{
		if (incentAdSession == null)
		{
			return;
		}

		if (incentAdSession.HasCache())
		{
			if (incentAdsFreeVIP != null)
			{
				if (incentAdsFreeVIP.IsReadyToPerformNextActivity)
				{
					incentAdsFreeVIP.ShouldTimeReset(false);
					ShowProgress(incentAdsFreeVIP.SignalCounter, incentAdsFreeVIP.SignalMaximum);
					if (buttonRoot != null)
					{
						buttonRoot.SetActive(true);
					}
					if (messageRoot != null)
					{
						messageRoot.SetActive(false);
					}						

					// If the activity is already eligible, the reward is claimed here without
					// another view.
					if (incentAdsFreeVIP.IsEligibleToGetReward)
                    {
                        incentAdsFreeVIP.TryGetReward(GetReward);
                    }
				}
				else
				{
					string message = Locale.Strings.incentAd_availableIn + " " + incentAdsFreeVIP.NextActiveTime();
					ShowMessage(message);
				}
			}
		}			
		else
		{
			retryCount++;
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
				// Invoke looks the method up by its string name, so renaming CacheNextAd breaks
				// this delayed retry without a compile error.
				Invoke("CacheNextAd", 5.0f);
			}
		}
	}

	void AdShowCallback(bool adCachedOrShown, bool isIncentSuccess, AdNetworkType ad)
	{
		if (incentAdSession != null)
		{
            if (incentAdSession != null)
            {
                incentAdSession.EndSession();
                incentAdSession = null;
            }				

			if (incentAdsFreeVIP != null && isIncentSuccess)
			{					
				DateTime endTime = DateTimeLib.ThapsterTime;
				TimeSpan ts = endTime - startShowAdTimeStamp; 
				double timeElapsedInSecs = ts.TotalSeconds;

				// A view whose callback arrives 7 s after Click gives 7 < 10. It is rejected, the
				// view is not counted and a new ad is requested.
				if (timeElapsedInSecs < 10.0)
				{
					MsgBox.OK("Error 3535", Locale.Strings.IncentAdReward_notFinish, null, true);
					ThemeSong.Unmute();
					showPleaseWaitMsg = true;
					CacheNextAd();
					return;
				}

				MeldaniaAnalyticsTagManager.TrackEventScreenFreeVIPAd(ad, this.incentAdsFreeVIP);

				incentAdsFreeVIP.SignalActivityPerformed();
				if (incentAdsFreeVIP.IsEligibleToGetReward)
				{
					ShowProgress(incentAdsFreeVIP.SignalCounter, incentAdsFreeVIP.SignalMaximum);
					if (buttonRoot != null)
					{
						buttonRoot.SetActive(true);
					}

					if (messageRoot != null)
					{
						messageRoot.SetActive(false);
					}

					incentAdsFreeVIP.TryGetReward(GetReward);
					ThemeSong.Unmute();
					return;
				}
				else
				{
					string param = Locale.Strings.incentAd_pleaseWatch;							
					// XXXXX becomes the number of views still needed. For example, a maximum of 5
					// with a counter of 3 gives "2".
					param = param.Replace("XXXXX", (incentAdsFreeVIP.SignalMaximum - incentAdsFreeVIP.SignalCounter).ToString());
					param = param.Replace("YYYYY", VIPHelper.ToVIPTimeString(incentAdsFreeVIP.Reward.Value));
					MsgBox.OK(Locale.Strings.incentAd_freeVip, param, null, false);
				}
			}
			else
			{
				MsgBox.OK("Error 3535", Locale.Strings.IncentAdReward_notFinish, null, true);
			}
		}

        // Reached when there was no session, when the incentive failed, or after the
        // remaining-views message. The eligible branch above returns without requesting a new ad.
        ThemeSong.Unmute();

        showPleaseWaitMsg = true;
		CacheNextAd();
	}

	void TryGetReward()
	{
		if (incentAdsFreeVIP != null && incentAdsFreeVIP.IsEligibleToGetReward)
		{
			incentAdsFreeVIP.TryGetReward(GetReward);
		}
	}

	/// <summary>
	/// Result callback from the activity's TryGetReward. On success it shows the purchase-success
	/// box and switches the tile to the next-available message with updated progress.
	/// </summary>
	void GetReward(bool getReward)
	{
		if (getReward)
		{
            MeldaniaAnalyticsTagManager.TrackEventVIPAdFreeDayOrHour(this.incentAdsFreeVIP);
            if (incentAdsFreeVIP != null)
			{
				string param = Locale.Strings.EasyShopDialog_BuySuccessMessage;
				param = param.Replace("XXXXX", "VIP " + VIPHelper.ToVIPTimeString(incentAdsFreeVIP.Reward.Value) + " " + Locale.Strings.vip_hour);
				MsgBox.OK(Locale.Strings.success, param, null, true);
				ShowMessage(Locale.Strings.incentAd_availableIn + " " + incentAdsFreeVIP.NextActiveTime());
				ShowProgress(incentAdsFreeVIP.SignalCounter, incentAdsFreeVIP.SignalMaximum);
			}
        }
	}

	/// <summary>
	/// When the activity is ready but no ad is cached, the click does nothing. When it is not
	/// ready, the click shows when the feature becomes available.
	/// </summary>
	public void Click()
	{
		if (incentAdsFreeVIP != null)
		{
			if (incentAdsFreeVIP.IsReadyToPerformNextActivity)
			{
				if (incentAdSession != null && incentAdSession.HasCache())
				{
					incentAdSession.TryShowCachedAd(AdShowCallback);
					if (incentAdSession.HasCache())
					{
						startShowAdTimeStamp = DateTimeLib.ThapsterTime;
						ThemeSong.Mute();
					}
				}				                    
            }
			else
			{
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
