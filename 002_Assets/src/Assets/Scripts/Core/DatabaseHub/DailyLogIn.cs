/*
 * Sends the daily check-in and daily-login reset requests to the server as queued
 * DatabaseHubTransaction objects, and hands the parsed reply to a caller callback. Each public
 * method builds the request URL, pairs the transaction with a response object, enqueues it with
 * DatabaseHubWorker and returns it at once. The reply arrives later in the transaction callback.
 * Both methods write the shared currentTransaction field, which is set on enqueue and cleared on
 * reply, so IsTransactioning reads true between the two.
 */
using System;

public static class DailyLogIn
{
	/// <summary>
	/// Holds the latest transaction from either method. A second call before the first reply
	/// replaces it, and whichever reply arrives first clears it.
	/// </summary>
	private static DatabaseHubTransaction currentTransaction;
	public static bool IsTransactioning
	{
		get
		{
			return currentTransaction != null;
		}
	}

	public static DatabaseHubTransaction CheckIn(Action<DailyLogInCheckInResponse> callback)
	{
		string requestToken = Guid.NewGuid().ToString();
		
		string script = ServerScripts.Core_DailyCheckIn;
		string requestURL = ServerSettings.ResolvedServerEndPoint[1] + "/" + script;
		requestURL += "?aid=" + AccountPortal.CurrentAccountID + "&datetime=" + DateTimeLib.ThapsterDateTimeString + "&token=" + requestToken;

		DatabaseHubTransaction checkinTransaction = new DatabaseHubTransaction(requestURL, true);

		DailyLogInCheckInResponse response = new DailyLogInCheckInResponse();
		response.transaction = checkinTransaction;
		response.requestToken = requestToken;
		response.script = script;

		checkinTransaction.callback = delegate(DatabaseHubTransaction t)
		{
			checkinTransaction = null;
			currentTransaction = null;

			// ParseTransaction takes this delegate by ref. When it comes back non-null, the
			// caller's callback runs below. When it comes back null, the callback is not called in
			// this method.
			Action<AccountSyncResponse> callbackAgain = delegate(AccountSyncResponse r)
			{
				if(callback != null)
				{
					callback(response);
				}
			};

			if(response.ParseTransaction(t, ref callbackAgain))
			{
				if(response.dailyLogInRecord.isJustCheckedIn == true)
				{
					// Analytics receives the number of used check-in slots this week, for example
					// 3 after the third check-in.
					int dayIndex = response.dailyLogInRecord.CountCheckIns();
					MeldaniaAnalyticsTagManager.TrackEventDailyLogin(dayIndex);
				}
				if(response.vipTimeRemain != null)
				{
					VIPManagerInstance.Instance.UpdateExpireTime(response.vipTimeRemain.Value);
				}
			}
			if(callbackAgain != null)
			{
				if(callback != null)
				{
					callback(response);
				}
			}

			t.Dispose();
		};

		currentTransaction = checkinTransaction;
		DatabaseHubWorker.Enqueue(checkinTransaction);
		return checkinTransaction;
	}

	public static DatabaseHubTransaction Reset(Action<ResponseBase> callback = null)
	{
		string requestToken = Guid.NewGuid().ToString();
		
		string script = ServerScripts.Core_DailyLoginReset;
		string requestURL = ServerSettings.ResolvedServerEndPoint[1] + "/" + script;
		requestURL += "?aid=" + AccountPortal.CurrentAccountID;

		DatabaseHubTransaction checkinTransaction = new DatabaseHubTransaction(requestURL, true);

		ResponseBase response = new ResponseBase();
		response.transaction = checkinTransaction;
		response.requestToken = requestToken;
		response.script = script;

		checkinTransaction.callback = delegate(DatabaseHubTransaction t)
		{
			checkinTransaction = null;
			currentTransaction = null;

			Action<AccountSyncResponse> callbackAgain = delegate(AccountSyncResponse r)
			{
				if(callback != null)
				{
					callback(response);
				}
			};

			// The parse result is ignored. The callback and the disposal below run the same way
			// whether parsing succeeded or not.
			if(response.ParseTransaction(t, ref callbackAgain))
			{
				// do nothing
			}
			if(callbackAgain != null)
			{
				if(callback != null)
				{
					callback(response);
				}
			}

			t.Dispose();
			ActivityView.Hide();
		};

		currentTransaction = checkinTransaction;
		DatabaseHubWorker.Enqueue(checkinTransaction);
		// The busy indicator shown here is hidden in the reply callback, on every reply path.
		ActivityView.Show("Resetting Dailylogin...");
		return checkinTransaction;
	}
}
