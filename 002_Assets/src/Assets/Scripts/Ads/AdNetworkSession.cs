using System;
using System.Collections.Generic;

// One ad for a location, from the networks the region weighs for it: shown at once (ShowAd) or cached to be
// shown later (CacheAd). A network that fails hands over to the next unless RetryDisabled.
public class AdNetworkSession {
	// How long a cache with retries disabled waits for an ad, unless SetTimeout says otherwise.
	const float CacheTimeout = 10f;

	readonly AdLocation location;
	readonly bool incent;
	readonly bool showAtOnce;
	readonly List<AdNetworkTable.AdWeight> candidates;
	Action onDone;
	Action<bool, bool, AdNetworkType> onShown;
	float delay;
	float timeout = -1f;
	float waited;
	bool cached;
	bool displayed;

	public AdPlacementBase ActivePlacement { get; private set; }
	public bool IsEnded { get; private set; }
	public bool RetryDisabled { get; set; }

	public AdPlacementBase ActiveNetwork {
		get { return ActivePlacement; }
	}

	internal AdNetworkSession(AdLocation location, bool incent, List<AdNetworkTable.AdWeight> candidates, Action onDone, float delay, bool showAtOnce, bool retryDisabled) {
		this.location = location;
		this.incent = incent;
		this.candidates = candidates;
		this.onDone = onDone;
		this.delay = delay;
		this.showAtOnce = showAtOnce;
		RetryDisabled = retryDisabled;
	}

	float Timeout {
		get { return timeout >= 0f ? timeout : !showAtOnce && RetryDisabled ? CacheTimeout : float.MaxValue; }
	}

	// Gives up when no ad has shown (ShowAd) or been cached (CacheAd) within the given seconds.
	public void SetTimeout(float seconds) {
		timeout = seconds;
	}

	public bool HasCache() {
		return cached && !IsEnded;
	}

	// Shows the cached ad; the callback gets (shown, incentive earned, network) once it is over, or at once if nothing is cached.
	public void TryShowCachedAd(Action<bool, bool, AdNetworkType> callback) {
		if (!HasCache() || onShown != null) {
			callback(false, false, AdNetworkType.None);
			return;
		}
		onShown = callback;
		ActivePlacement.internalShow();
		ActivePlacement.Unhide();
	}

	public void EndSession() {
		if (IsEnded)
			return;
		IsEnded = true;
		if (ActivePlacement != null) {
			ActivePlacement.End();
			ActivePlacement.Update();
		}

		Action done = onDone;
		onDone = null;
		if (done != null)
			done();
		Action<bool, bool, AdNetworkType> shown = onShown;
		onShown = null;
		if (shown != null)
			shown(displayed, ActivePlacement.IsIncentSuccess, ActivePlacement.AdNetworkType);
	}

	// The next network by weight, or the end when none is left.
	void NextPlacement() {
		int total = 0;
		foreach (AdNetworkTable.AdWeight candidate in candidates)
			total += candidate.weight;
		if (total == 0) {
			EndSession();
			return;
		}
		int pick = UnityEngine.Random.Range(0, total);
		AdNetworkTable.AdWeight chosen = candidates[0];
		foreach (AdNetworkTable.AdWeight candidate in candidates) {
			chosen = candidate;
			pick -= candidate.weight;
			if (pick < 0)
				break;
		}
		candidates.Remove(chosen);
		ActivePlacement = new ZendaToPlacement(location, incent);
	}

	// Run each frame by AdNetwork.
	internal void Update(float deltaTime) {
		if (IsEnded)
			return;
		if (delay > 0f) {
			delay -= deltaTime;
			return;
		}
		if (ActivePlacement == null || ActivePlacement.IsEnded && ActivePlacement.IsFailed && !RetryDisabled && onShown == null && candidates.Count > 0)
			NextPlacement();
		if (IsEnded)
			return;

		ActivePlacement.Update();
		if (showAtOnce || onShown != null) {
			ActivePlacement.internalShow();
			if (!displayed && ActivePlacement.IsShowing) {
				displayed = true;
				MeldaniaAnalyticsTagManager.TrackEventAdNetwork(ActivePlacement.AdNetworkType, location);
			}
		} else if (cached || ActivePlacement.IsCached) {
			if (!cached) {
				cached = true;
				Action done = onDone;
				onDone = null;
				if (done != null)
					done();
			}
			return;
		}

		if (ActivePlacement.IsEnded) {
			if (!ActivePlacement.IsFailed || RetryDisabled || onShown != null || candidates.Count == 0)
				EndSession();
		} else if (!displayed) {
			waited += deltaTime;
			if (waited >= Timeout)
				EndSession();
		}
	}
}
