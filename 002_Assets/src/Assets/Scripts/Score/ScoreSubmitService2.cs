/*
 * Submits the result of one play to the server and applies what comes back: the score records,
 * total experience and coin balance. Only one submission runs at a time, tracked by the static
 * currentTransaction from enqueue until the completion callback. An activity view covers the wait.
 */
using System;
using System.Globalization;

public static class ScoreSubmit
{
	static DatabaseHubTransaction currentTransaction;
	public static bool IsTransactioning
	{
		get
		{
			return currentTransaction != null;
		}
	}


	/// <summary>
	/// Reports the play's accuracy to analytics. It is called only after a reply parses.
	/// </summary>
	static void SendAnalytic (float accuracy)
	{
		MeldaniaAnalyticsTagManager.TrackEventScreenSongSessionSummary (accuracy);
	}

	public static DatabaseHubTransaction Submit (bool isThapsterMode,
		string accountId, string facebookId, string productId, string playRequestId, Lane mode, Difficulty difficulty,
		int score, int combo, int perfect, float accuracy, bool isdead, Action<ScoreSubmitResponse> callback)
	{		
		if (IsTransactioning)
		{
			if (callback != null)
			{
				var r = new ScoreSubmitResponse();
				r.error = true;
				callback (r);
			}
			return null;
		}
		
		var token = Guid.NewGuid().ToString();
		var script = ServerScripts.Core_ScoreSubmit;
		// Accuracy is formatted with the invariant culture, so the decimal separator is always a
		// dot whatever the device locale; 97.5 never becomes 97,5.
		var url = 
			ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?token=" + token +
				"&aid=" + accountId +
				"&fid=" + facebookId +
				"&pid=" + productId +
				"&prid=" + playRequestId +
				"&ss=" + score +
				"&sc=" + combo +
				"&sp=" + perfect +
				"&acy=" + accuracy.ToString (CultureInfo.InvariantCulture) +
				"&m=" + GameModeKeys.GetModeString (mode) +
				"&d=" + difficulty;
		
		// The mode and death flags are sent only when true, as istm=1 and isde=1.
		if (isThapsterMode)
			url += "&istm=1";

		if (isdead)
			url += "&isde=1";

		var submitTransaction = new DatabaseHubTransaction (url);
		var response = new ScoreSubmitResponse ();
		response.transaction = submitTransaction;
		response.requestToken = token;
		response.script = script;
		ActivityView.Show (string.Empty);
		submitTransaction.callback = (t) =>
		{
			ActivityView.Hide();
			submitTransaction = null;
			currentTransaction = null;

			if (response.ParseTransaction (t))
			{
				SendAnalytic(accuracy);
				Handle (response);
			} else {
			}

			if (callback != null)
				callback (response);
			t.Dispose();
		};
		
		currentTransaction = submitTransaction;
		DatabaseHubWorker.Enqueue (submitTransaction);
		return submitTransaction;
	}

	/// <summary>
	/// Score records are always stored. Experience and coins are applied only when the response
	/// includes them.
	/// </summary>
	static void Handle (ScoreSubmitResponse response)
	{
		AccountScoresTable.Instance.SetRecordLocal (response.scoresVersion, response.json);
		if (response.expTotal != null)
			AccountPortal.CurrentAccountExp = response.expTotal.Value;
		
		if (response.tcTotal != null)
			AccountPortal.CurrentAccountThapCoin = response.tcTotal.Value;
	}
}
