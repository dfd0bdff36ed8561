using System;
using UnityEngine;

// Holds the account's VIP pass: its end in server time, set from the seconds left that the server sends.
public class VIPManagerInstance : MonoBehaviour
{
	public static VIPManagerInstance Instance { get; private set; }

	public event EventHandler<VIPEventArgs> OnVIPEvent;

	DateTime expireTime = DateTime.MinValue;
	bool wasActive;

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		if (wasActive && !IsActive())
		{
			Notify();
		}
	}

	public bool IsActive()
	{
		return DateTimeLib.ServerDateTime < expireTime;
	}

	// Seconds left, 0 when not active.
	public long TimeRemain()
	{
		return Math.Max(0, (long)(expireTime - DateTimeLib.ServerDateTime).TotalSeconds);
	}

	// "2d 5h 3m 10s", from the largest unit that is not zero.
	public string TimeRemainText()
	{
		TimeSpan t = TimeSpan.FromSeconds(TimeRemain());
		if (t.Days > 0)
			return t.Days + "d " + t.Hours + "h " + t.Minutes + "m " + t.Seconds + "s";
		if (t.Hours > 0)
			return t.Hours + "h " + t.Minutes + "m " + t.Seconds + "s";
		if (t.Minutes > 0)
			return t.Minutes + "m " + t.Seconds + "s";
		return t.Seconds + "s";
	}

	public void UpdateExpireTime(long secondsRemain)
	{
		expireTime = DateTimeLib.ServerDateTime.AddSeconds(secondsRemain);
		if (wasActive != IsActive())
		{
			Notify();
		}
	}

	// Debug: ends the account's VIP pass on the server, then here.
	public DatabaseHubTransaction ForceExpire(string accountId, Action<ResponseBase> callback)
	{
		string script = ServerScripts.Core_VIPForceExpire;
		DatabaseHubTransaction transaction = new DatabaseHubTransaction(ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?aid=" + accountId, true);
		ResponseBase response = new ResponseBase();
		response.transaction = transaction;
		response.requestToken = Guid.NewGuid().ToString();
		response.script = script;
		transaction.callback = delegate(DatabaseHubTransaction t)
		{
			if (response.ParseTransaction(t) && response.ok)
			{
				UpdateExpireTime(0);
			}
			if (callback != null)
			{
				callback(response);
			}
			t.Dispose();
		};
		DatabaseHubWorker.Enqueue(transaction);
		return transaction;
	}

	void Notify()
	{
		wasActive = IsActive();
		if (OnVIPEvent != null)
		{
			OnVIPEvent(this, new VIPEventArgs(wasActive));
		}
	}
}
