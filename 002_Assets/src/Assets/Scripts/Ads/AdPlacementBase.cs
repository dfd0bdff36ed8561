using System;

// One ad of a network for a location: it is cached, shown, hidden and ended for an AdNetworkSession,
// and tells the screens (OnDisplay, OnDismiss) when it covers them.
public abstract class AdPlacementBase {
	public static event Action<AdPlacementBase> OnDisplay;
	public static event Action<AdPlacementBase> OnDismiss;

	bool displayed;

	public AdNetworkType AdNetworkType { get; protected set; }
	public abstract bool IsCached { get; }
	public abstract bool IsShowing { get; }
	public abstract bool IsEnded { get; }
	public abstract bool IsFailed { get; }
	public abstract bool IsIncentSuccess { get; }

	public abstract void internalShow();
	public abstract void Hide();
	public abstract void Unhide();
	public abstract void End();

	// Called each frame by the session: raises OnDisplay once the ad shows and OnDismiss once it is gone.
	internal void Update() {
		if (!displayed && IsShowing) {
			displayed = true;
			if (OnDisplay != null)
				OnDisplay(this);
		} else if (displayed && IsEnded) {
			displayed = false;
			if (OnDismiss != null)
				OnDismiss(this);
		}
	}
}
