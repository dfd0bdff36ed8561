/*
 * Redeems a serial code with the server and resyncs the account before reporting back. A
 * submission is refused while its own request, an account sync or any table transaction is
 * running. Success and failure both end in AccountSync.Sync. After the sync, a server-supplied
 * message is shown if there is one, and the callback runs when that message is dismissed, or at
 * once if there is none.
 */
using UnityEngine;
using System;

public class SerialSubmit
{
	static DatabaseHubTransaction currentTransaction;
	/// <summary>
	/// Broader than the other services' checks: an account sync or any table transaction also
	/// blocks a new serial submission.
	/// </summary>
	public static bool IsTransactioning
	{
		get
		{
			return currentTransaction != null || AccountSync.IsTransactioning || TableBase.IsAnyTableTransactioning;
		}
	}

	public static DatabaseHubTransaction Submit (string serial, Action<SerialSubmitResponse> callback)
	{		
		if (IsTransactioning)
		{
			if (callback != null)
			{
				var r = new SerialSubmitResponse();
				r.error = true;
				callback (r);
			}
			return null;
		}
		
		var token = Guid.NewGuid().ToString();
		var script = ServerScripts.Core_SerialSubmit;
		var url = 
			ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?token=" + token +
				"&aid=" + AccountPortal.CurrentAccountID +
				"&fid=" + AccountPortal.CurrentAccountConnectedFacebookID +
				"&srl=" + serial;
		
		var serialTransaction = new DatabaseHubTransaction (url);
		var response = new SerialSubmitResponse ();
		response.transaction = serialTransaction;
		response.requestToken = token;
		response.script = script;
		serialTransaction.callback = (t) =>
		{
			ActivityView.Hide();
			serialTransaction = null;
			currentTransaction = null;
			// A reply that fails to parse or is not ok takes the failure path, which still syncs
			// the account before reporting.
			if (response.ParseTransaction (t) && response.ok)
			{
				Handle (response, callback);
			} else {
				AccountSync.Sync((s)=>{
					if(!string.IsNullOrEmpty(response.serialErrorMessage)){
						MsgBox.OK(Locale.Strings.error,response.serialErrorMessage,()=>{
							if(callback!=null)callback(response);
						});
					}else{
						if (callback != null)callback(response);
					}
				},false);
			}
			t.Dispose();
		};
		
		currentTransaction = serialTransaction;
		DatabaseHubWorker.Enqueue (serialTransaction);
		return serialTransaction;
	}
	/// <summary>
	/// After syncing, a success message triggers reward tracking by the json "type". Coins, Gems
	/// and VIP send the value as a number, Skin sends it as text, and any other type tracks
	/// nothing. The message is then shown.
	/// </summary>
	private static void Handle (SerialSubmitResponse response, Action<SerialSubmitResponse> callback)
	{
		if (response.ok) {
			AccountSync.Sync ((s) => {
				if(!string.IsNullOrEmpty(response.serialSuccessMessage)){
					var responseJson = response.json;
					long serialValue = 0;
					if (responseJson["type"].ToString() == "Coins"){
						serialValue = System.Convert.ToInt64(responseJson["value"]);
						MeldaniaAnalyticsTagManager.TrackEventSerialCoin(serialValue);
					}else if (responseJson["type"].ToString() == "Gems"){
						serialValue = System.Convert.ToInt64(responseJson["value"]);
						MeldaniaAnalyticsTagManager.TrackEventSerialGem(serialValue);
					}else if (responseJson["type"].ToString() == "VIP"){
						serialValue = System.Convert.ToInt64(responseJson["value"]);
						MeldaniaAnalyticsTagManager.TrackEventSerialVIP(serialValue);
					}else if (responseJson["type"].ToString() == "Skin"){
						MeldaniaAnalyticsTagManager.TrackEventSerialTheme(responseJson["value"].ToString());
					}

					MsgBox.OK(Locale.Strings.success,response.serialSuccessMessage,()=>{
						if(callback!=null)callback(response);
					});
				}else{
					if(callback!=null)callback(response);
				}
			}, false);
		}else{
			if (callback != null)
				callback (response);
		}
	}
}
