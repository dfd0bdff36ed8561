// A ZendaTo ad for a location, at the placement id the region's ad settings give it.
public class ZendaToPlacement : AdPlacementBase {
	public ZendaToSession session;
	public string placementId;

	readonly ZendaToShowOption option;
	bool ended;
	bool failed;
	bool incentSuccess;

	public ZendaToPlacement(AdLocation location, bool incent) {
		AdNetworkType = AdNetworkType.ZendaTo;
		placementId = AppRegionMeta.Active.GetAdId(AdNetworkType.ZendaTo, location);

		option = new ZendaToShowOption();
		if (incent) {
			option.ClientTargeting.CreativeFormat = ZendaToCreativeFormat.InterstitialVideo;
			option.ClientTargeting.VideoBehaviour = ZendaToVideoBehaviour.NonSkippable;
		}
		option.OnEndedEvent = (success) => {
			incentSuccess = success;
			Ended();
		};
		option.OnFailedEvent = () => {
			failed = true;
			Ended();
		};
	}

	// Asked as the session ends, the engine requests the placement's next ad then.
	void Ended() {
		ended = true;
		ZendaTo.IsReady(placementId, option);
	}

	// A placement not ready sends the request the engine queued for it: the engine itself sends one only as a session ends.
	public override bool IsCached {
		get {
			if (string.IsNullOrEmpty(placementId))
				return false;
			if (ZendaTo.IsReady(placementId, option))
				return true;
			ZendaToEngine.Instance.Scanner.ScanQueuedRequest();
			return false;
		}
	}

	public override bool IsShowing {
		get { return session != null && !ended && (session.AdPlayer != null || (session.IsCreativeReady && !session.IsHidden)); }
	}

	public override bool IsEnded {
		get { return ended; }
	}

	public override bool IsFailed {
		get { return failed; }
	}

	public override bool IsIncentSuccess {
		get { return incentSuccess; }
	}

	public override void internalShow() {
		if (session != null || ended)
			return;
		if (string.IsNullOrEmpty(placementId)) {
			failed = true;
			ended = true;
			return;
		}
		session = ZendaTo.Show(placementId, option);
	}

	public override void Hide() {
		if (session != null)
			session.Hide();
	}

	public override void Unhide() {
		if (session != null)
			session.Show();
	}

	public override void End() {
		if (session != null && !session.IsSessionEnded)
			session.ForceEndSession();
		ended = true;
	}
}
