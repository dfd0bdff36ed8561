/*
 * Sends guardian actions to the server as a URL with query parameters and hands a parsed response
 * of the matching type to the caller. Every public method passes its script name and the
 * parameters it needs into CallHelper, leaving the rest null. Only non-empty parameters are
 * appended, in a fixed order after a fresh GUID token and the account id. For example, Summon with
 * account a1, theme t9 and gacha type g builds
 * endpoint/script?token=…&acid=a1&themeid=t9&gachaType=g. One static transaction field lets only
 * one request run at a time, and an activity indicator is shown while it runs.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public static class GuardianServerAPI
{
	/// <summary>
	/// Non-null while a request is in flight; it is cleared in the completion callback after the
	/// caller's callback returns.
	/// </summary>
	private static DatabaseHubTransaction currentTransaction;
	// -------------------------------------------------------
	// Evolve
	// -------------------------------------------------------
	public static void Evolve(string accountId, string guardianInstanceId, Action<GuardianEvolveResponse> callback)
	{
		CallHelper<GuardianEvolveResponse>(ServerScripts.Core_GuardianEvolve, accountId, null, guardianInstanceId, null, null, null, null, callback);
	}

	// -------------------------------------------------------
	// ReEvolve
	// -------------------------------------------------------
	[Obsolete]
	public static void ReEvolve(string accountId, string playRequestId, string guardianInstanceId, Action<GuardianReEvolveResponse> callback)
	{
		CallHelper<GuardianReEvolveResponse>(null, accountId, null, guardianInstanceId, null, playRequestId, null, null, callback);
	}
	
	// -------------------------------------------------------
	// FlashDealEvolve
	// -------------------------------------------------------
	[Obsolete]
	public static void FlashDealEvolve(string accountId, string playRequestId, string guardianInstanceId, string guardianId, Action<GuardianFlashDealEvolveResponse> callback)
	{
		CallHelper<GuardianFlashDealEvolveResponse>(null, accountId, guardianId, guardianInstanceId, null, playRequestId, null, null, callback);
	}

	// -------------------------------------------------------
	// ReIncubate
	// -------------------------------------------------------
	public static void ReIncubate(string accountId, string themeProductId, string eggId, Action<GuardianReIncubateResponse> callback)
	{
		// eggId is sent as the egg parameter alongside the theme id.
		CallHelper<GuardianReIncubateResponse>(ServerScripts.Core_GuardianReIncubate, accountId, null, null, themeProductId, null, eggId, null, callback);
	}

	// -------------------------------------------------------
	// EliminateReIncubateCooldown
	// -------------------------------------------------------
	[Obsolete]
	public static void EliminateReIncubateCooldown(string accountId, string themeProductId, Action<GuardiaEliminateReIncubateCooldownResponse> callback)
	{
		CallHelper<GuardiaEliminateReIncubateCooldownResponse>(null, accountId, null, null, themeProductId, null, null, null, callback);
	}

	// -------------------------------------------------------
	// Release
	// -------------------------------------------------------
	public static void Release(string accountId, string guardianInstanceId, Action<GuardianReleaseResponse> callback)
	{
		CallHelper<GuardianReleaseResponse>(ServerScripts.Core_GuardianRelease, accountId, null, guardianInstanceId, null, null, null, null, callback);
	}

	// -------------------------------------------------------
	// Summon
	// -------------------------------------------------------
	public static void Summon(string accountId, string themeProductId, string gachaType, Action<GuardianSummonResponse> callback)
	{
		// themeProductId goes out as themeid and gachaType under its own name; the other id slots
		// stay null and are left out of the URL.
		CallHelper<GuardianSummonResponse>(ServerScripts.Core_GuardianSummon, accountId, null, null, themeProductId, null, null, gachaType, callback);
	}

	//
	// Helper
	//

	private static void CallHelper<T>(string script, string accountId, string guardianId, string guardianInstanceId, string themeProductId, string playRequestId, string eggId, string gachaType, Action<T> callback)
		where T : ResponseBase, new()
	{
		if(currentTransaction != null)
		{
			// A second request made while one is pending is not queued; its callback gets a fresh
			// response with nothing parsed, straight away.
			callback(new T());
			return;
		}
		
		string token = Guid.NewGuid().ToString();
		string url = ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?token=" + token + "&acid=" + accountId;
		if(!string.IsNullOrEmpty(guardianId)) url += "&gdid=" + guardianId;
		if(!string.IsNullOrEmpty(guardianInstanceId)) url += "&gdinstid=" + guardianInstanceId;
		if(!string.IsNullOrEmpty(themeProductId)) url += "&themeid=" + themeProductId;
		if(!string.IsNullOrEmpty(playRequestId)) url += "&prid=" + playRequestId;
		if(!string.IsNullOrEmpty(eggId)) url += "&egg=" + eggId;
		if(!string.IsNullOrEmpty(gachaType)) url += "&gachaType=" + gachaType;

		DatabaseHubTransaction transaction = new DatabaseHubTransaction(url, true);
		
		T response = new T();
		response.transaction = transaction;
		response.requestToken = token;
		response.script = script;
		
		ActivityView.Show();
		transaction.callback = delegate(DatabaseHubTransaction t) {
			// Hides the indicator shown before enqueueing, then parses the reply into the response
			// that already carries the request token and script.
			ActivityView.Hide();
			response.ParseTransaction(t);

			callback(response);
			t.Dispose();
			// Cleared last, so a request started from inside callback still finds the guard set
			// and is answered at once with an empty response.
			currentTransaction = null;
		};

		currentTransaction = transaction;
		DatabaseHubWorker.Enqueue(currentTransaction);
	}
}
