using System;
using System.Collections.Generic;
using UnityEngine;

// The game's ad mediation: picks a network the region weighs for a location and shows or caches its ad.
// GlobalManager adds it; it runs the sessions each frame.
public class AdNetwork : MonoBehaviour {
	public static AdNetwork _instance;

	static readonly List<AdNetworkSession> sessions = new List<AdNetworkSession>();

	// Starts the ad engines with the region's settings.
	public static void InitAdNetworks() {
		ZendaToConfig.UsingSandbox = ThapsterConfig.Instance.isZendaToSandbox;
		ZendaTo.Init(AppRegionMeta.Active.GetAdApplicationId(AdNetworkType.ZendaTo), region: AppRegionMeta.SelectedAppRegionId);
	}

	// Shows an ad for the location after the delay; onDone is called when it is over, at once when there is none (then null).
	public static AdNetworkSession ShowAd(AdLocation location, bool incent, Action onDone, float delay, bool retryDisabled) {
		return Begin(location, incent, onDone, delay, true, retryDisabled);
	}

	// Caches an ad for the location; onCached is called when it is cached or given up (see HasCache), at once when there is none (then null).
	public static AdNetworkSession CacheAd(AdLocation location, bool incent, Action onCached, bool retryDisabled = false) {
		return Begin(location, incent, onCached, 0f, false, retryDisabled);
	}

	static AdNetworkSession Begin(AdLocation location, bool incent, Action onDone, float delay, bool showAtOnce, bool retryDisabled) {
		List<AdNetworkTable.AdWeight> candidates = AppRegionMeta.Active.GetAdCandidates(location);
		if (VIPManagerInstance.Instance.IsActive())
			candidates.RemoveAll(c => !AppRegionMeta.Active.GetAdIgnoreVIP(c.network, location));
		if (candidates.Count == 0) {
			if (onDone != null)
				onDone();
			return null;
		}
		AdNetworkSession session = new AdNetworkSession(location, incent, candidates, onDone, delay, showAtOnce, retryDisabled);
		sessions.Add(session);
		return session;
	}

	void Awake() {
		sessions.Clear();
	}

	void Update() {
		foreach (AdNetworkSession session in sessions.ToArray())
			session.Update(Time.deltaTime);
		sessions.RemoveAll(s => s.IsEnded);
	}
}
