using System;

// Sent by VIPManagerInstance.OnVIPEvent when the VIP pass starts or ends.
public class VIPEventArgs : EventArgs
{
	public bool active;

	public VIPEventArgs(bool active)
	{
		this.active = active;
	}
}
