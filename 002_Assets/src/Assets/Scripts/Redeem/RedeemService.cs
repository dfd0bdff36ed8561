/*
 * Sends in-app purchase receipts to the server for redemption and applies the result, a new TP
 * balance or a VIP expiry. Both public Purchase overloads pass method "Purchase" and amount 0 to
 * Redeem; they differ only in whether store-signature fields are supplied. Redeem allows one
 * request at a time through the static currentTransaction, which is set on enqueue and cleared in
 * the completion callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class RedeemService
{
	static DatabaseHubTransaction currentTransaction;
	public static bool IsTransactioning
	{
		get
		{
			return currentTransaction != null;
		}
	}

	public static DatabaseHubTransaction Purchase (string transactionId, string iapid, string receipt, bool tryRestore, Action<RedeemResponse> callback)
	{
		return Redeem (AccountPortal.CurrentAccountID, AccountPortal.CurrentAccountConnectedFacebookID,
			transactionId, "Purchase", 0, iapid, receipt, null, null,null, tryRestore, callback);
	}
	
	
	public static DatabaseHubTransaction Purchase (string transactionId, string iapid, string receipt, string iab_signature, string iab_originalJson, string iab_developerPayload, bool tryRestore, Action<RedeemResponse> callback)
	{
		return Redeem (AccountPortal.CurrentAccountID, AccountPortal.CurrentAccountConnectedFacebookID,
		               transactionId, "Purchase", 0, iapid, receipt, iab_signature, iab_originalJson, iab_developerPayload, tryRestore, callback);
	}

	/// <summary>
	/// If a request is already in flight, the callback gets a bare error response synchronously and
	/// null is returned. Otherwise ids travel in the query string and receipt data in the POST
	/// body.
	/// </summary>
	private static DatabaseHubTransaction Redeem (string accountId, string facebookId, string redeemId, string method, int amount, string iapid, string receipt, string iab_signature, string iab_originalJson,string iab_developerPayload,bool tryRestore, Action<RedeemResponse> callback)
	{
		if (IsTransactioning)
		{
			if (callback != null)
			{
				var r = new RedeemResponse();
				r.error = true;
				callback (r);
			}
			return null;
		}

		// The signature is URI-escaped before posting. Null or empty stays empty and is then left
		// out of the body.
		string androidiab_signature = string.IsNullOrEmpty(iab_signature) ? string.Empty : Uri.EscapeDataString(iab_signature);
		var token = Guid.NewGuid().ToString();
		var script = string.Empty;
		// The server script is chosen by IAP type, TP first and then VIP. If neither matches,
		// script stays empty.
		if (IAPTable.Instance.IsThapPoint(iapid))
			script = ServerScripts.Core_Redeem;
		else if (IAPTable.Instance.IsVIP(iapid))
			script = ServerScripts.Core_VIPRedeem;
		var url = ServerSettings.ResolvedServerEndPoint[1] + "/" + script;
		
		// tryRestore is concatenated as a bool, so it is sent as True or False.
		url += "?token=" + token +
			"&aid=" + accountId +
				"&fid=" + facebookId +
				"&rid=" + redeemId +
				"&method=" + method +
				"&amount=" + amount +
				"&tryrestore=" + tryRestore;
		if (!string.IsNullOrEmpty (iapid))
			url += "&iapid=" + iapid;
		
		// Each POST field is added only when it is non-empty.
		var dicPost = new Dictionary<string, string> ();
		if (!string.IsNullOrEmpty(receipt))
			dicPost.Add ("rcpt", receipt);
		if (!string.IsNullOrEmpty(androidiab_signature))
			dicPost.Add ("sn", androidiab_signature);
		if (!string.IsNullOrEmpty(iab_originalJson))
			dicPost.Add("oj",iab_originalJson);
		if (!string.IsNullOrEmpty(iab_developerPayload))
			dicPost.Add("dp",iab_developerPayload);
		
		var redeemTransaction = new DatabaseHubTransaction (url, true, dicPost);
		var response = new RedeemResponse ();
		response.transaction = redeemTransaction;
		response.requestToken = token;
		response.script = script;
		redeemTransaction.callback = (t) =>
		{
			redeemTransaction = null;
			currentTransaction = null;
			if (response.ParseTransaction (t))
			{
				Handle (response);
			} else{
			}
			if (callback != null)
				callback (response);
			t.Dispose();
		};
		
		currentTransaction = redeemTransaction;
		DatabaseHubWorker.Enqueue (redeemTransaction);
		return redeemTransaction;
	}

	/// <summary>
	/// Applies only what the response carries: a new TP value overwrites the account balance, and a
	/// remaining time goes to the VIP manager.
	/// </summary>
	static void Handle (RedeemResponse response)
	{
		if (response.newThapPoint != null)
			AccountPortal.CurrentAccountThapPoint = response.newThapPoint.Value;

		if( response.timeRemain != null)
		{
			VIPManagerInstance.Instance.UpdateExpireTime(response.timeRemain.Value);
		}
	}


}
