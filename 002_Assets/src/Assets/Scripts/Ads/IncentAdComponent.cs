using System;
using System.Collections.Generic;
using UnityEngine;

// The "watch a video for a reward" part of a screen: keeps an incentivised ad cached for its location, shows it,
// and after a full view claims the location's reward from the server, unless the caller handles the result itself.
public class IncentAdComponent : MonoBehaviour {
	static readonly List<IncentAdComponent> all = new List<IncentAdComponent>();

	public AdLocation location;
	public bool autoRetry = true;

	Action<bool> onCached;
	AdNetworkSession session;
	bool caching;
	bool suspended;
	DateTime shownAt;

	public int IncentSuccessCount { get; private set; }
	public bool IsAdShowing { get; private set; }

	public bool HasCache {
		get { return session != null && session.HasCache(); }
	}

	void Awake() {
		all.Add(this);
	}

	// Screens that do not call StartCaching cache for the location set on the component.
	void Start() {
		if (!caching)
			StartCaching(location, null);
	}

	void OnDestroy() {
		all.Remove(this);
		EndSession();
	}

	// Caches ads for the location from now on; onCached gets whether each try found one.
	public void StartCaching(AdLocation location, Action<bool> onCached) {
		this.location = location;
		this.onCached = onCached;
		caching = true;
		CacheNextIncentAd();
	}

	public void StopCaching() {
		caching = false;
		CancelInvoke("CacheNextIncentAd");
		EndSession();
	}

	public void CacheNextIncentAd() {
		if (!caching || suspended || IsAdShowing || HasCache)
			return;
		EndSession();
		session = AdNetwork.CacheAd(location, true, OnCached, true);
	}

	void OnCached() {
		bool cached = session != null && session.HasCache();
		if (onCached != null)
			onCached(cached);
		if (!cached && caching && autoRetry)
			Invoke("CacheNextIncentAd", 2f);
	}

	public void EndSession() {
		if (session != null) {
			session.EndSession();
			session = null;
		}
	}

	// Seconds since the ad began to show.
	public double ShownTime() {
		return (DateTime.UtcNow - shownAt).TotalSeconds;
	}

	public void IncentAdAnalytic(string action, string network) {
		MeldaniaAnalyticsTagManager.TrackEventIncentAd(action, network, session, location);
	}

	// Shows the cached ad, then claims the reward when it was watched to the end.
	public void TryShowCachedVideo() {
		TryShowCachedVideo(ClaimReward);
	}

	public void TryShowCachedVideo(Action<bool, bool, AdNetworkType> callback) {
		if (!HasCache) {
			callback(false, false, AdNetworkType.None);
			return;
		}
		IsAdShowing = true;
		shownAt = DateTime.UtcNow;
		session.TryShowCachedAd((shown, incentSuccess, network) => {
			IsAdShowing = false;
			if (incentSuccess) {
				IncentSuccessCount++;
				MeldaniaAnalyticsTagManager.TrackEventIncentAdLocation(network);
			}
			callback(shown, incentSuccess, network);
			if (autoRetry)
				Invoke("CacheNextIncentAd", 2f);
		});
	}

	void ClaimReward(bool shown, bool incentSuccess, AdNetworkType network) {
		EndSession();
		if (!incentSuccess) {
			IncentAdAnalytic("ViewFail", network.ToString());
			if (shown)
				GlobalManager.instance.CreateIncentAdRewardDialog().SetIncentFail(Locale.Strings.IncentAdReward_notFinish);
			return;
		}
		IncentAdAnalytic("ViewSuccess", network.ToString());

		string requestToken = Guid.NewGuid().ToString();
		string script = ServerScripts.Core_IncentAdReward;
		DatabaseHubTransaction transaction = new DatabaseHubTransaction(ServerSettings.ResolvedServerEndPoint[0] + "/" + script +
			"?token=" + requestToken +
			"&aid=" + AccountPortal.CurrentAccountID +
			"&loc=" + location);
		IncentAdGetRewardResponse response = new IncentAdGetRewardResponse();
		response.transaction = transaction;
		response.requestToken = requestToken;
		response.script = script;
		transaction.callback = (t) => {
			IncentAdRewardDialog dialog = GlobalManager.instance.CreateIncentAdRewardDialog();
			if (response.ParseTransaction(t)) {
				MeldaniaAnalyticsTagManager.TrackEventIncentAdPrize(response);
				dialog.SetReward(response.conversionAttribute, response.rewardAmountReceived);
			} else {
				dialog.SetIncentFail(response.errorMessage);
			}
		};
		DatabaseHubWorker.Enqueue(transaction);
	}

	// Stops every other component's caching (an ad shown elsewhere needs the network); they are kept in the list.
	public static void SuspendCachingAllOthers(List<IncentAdComponent> suspended) {
		foreach (IncentAdComponent component in all) {
			if (component.suspended || component.IsAdShowing)
				continue;
			component.suspended = true;
			component.EndSession();
			suspended.Add(component);
		}
	}

	public static void ResumeCachingAllOthers(List<IncentAdComponent> suspended) {
		foreach (IncentAdComponent component in suspended) {
			if (component == null)
				continue;
			component.suspended = false;
			component.CacheNextIncentAd();
		}
		suspended.Clear();
	}
}
