/*
 * Sends account requests to server scripts as query-string URLs and reports each outcome to a
 * caller's callback. Every request goes through Call, which adds account and device parameters and
 * a fresh token, enqueues a DatabaseHubTransaction on DatabaseHubWorker and records it in
 * currentTransaction. When a reply parses, a per-script handler writes its results into
 * AccountPortal and the data tables. FacebookLogin and Logout then chain a launch Sync, so their
 * caller hears back only after that sync.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public static class AccountSync
{
	/// <summary>
	/// Holds the transaction most recently enqueued by Call; the completion callback of any Call
	/// transaction resets it to null, and IsTransactioning reads it.
	/// </summary>
	static DatabaseHubTransaction currentTransaction = null;
	
	public static bool IsTransactioning { get { return currentTransaction != null; } }
	
	#region Call
	
	public static DatabaseHubTransaction Sync(System.Action<AccountSyncResponse> callback, bool forceByPass = false)
	{
		return Call(
			null,
			ServerScripts.Core_Sync,
			"&fid=" + AccountPortal.CurrentAccountConnectedFacebookID,
			false,
			HandleSyncResult,
			callback,
			forceByPass);
	}

	/// <summary>
	/// The bool is appended as text, giving launch=True or launch=False.
	/// </summary>
	public static DatabaseHubTransaction Sync(bool isLaunch, System.Action<AccountSyncResponse> callback)
	{
		return Call(null,
			ServerScripts.Core_Sync,
			"&fid=" + AccountPortal.CurrentAccountConnectedFacebookID + "&launch=" + isLaunch,
			false,
			HandleSyncResult,
			callback);
	}

	public static DatabaseHubTransaction Sync(bool isLaunch, System.Action<AccountSyncResponse> callback, string oneSigId)
	{
		return Call(null,
			ServerScripts.Core_Sync,
			"&fid=" + AccountPortal.CurrentAccountConnectedFacebookID + "&launch=" + isLaunch + "&onesigid="+oneSigId,
			false,
			HandleSyncResult,
			callback);
	}
	
	public static DatabaseHubTransaction CheckTrustedDevice(System.Action<AccountSyncResponse> callback)
	{
		return Call(null,
			ServerScripts.Core_TrustedDevicesCheck,
			null,
			false,
			null,
			callback);
	}
	
	public static DatabaseHubTransaction CheckStatus(string endpoint, System.Action<AccountSyncResponse> callback)
	{
		return Call(endpoint,
			ServerScripts.Status,
			null,
			false,
			null,
			callback);
	}
	
	public static DatabaseHubTransaction FacebookLogin(string facebookId, FacebookConnectResult fb, System.Action<AccountSyncResponse> callback)
	{
		// The email is escaped in place, so the caller's fb object keeps the escaped form; the
		// other text fields go through EscapeParam instead.
		if (!string.IsNullOrEmpty(fb.email))
			fb.email = Uri.EscapeDataString(fb.email);

		return Call(
			null,
			ServerScripts.Core_FacebookLogin,
			 "&fid=" + facebookId +
			 "&fe=" + fb.email +
			 "&fn=" + EscapeParam(fb.name) +
			 "&fbd=" + EscapeParam(fb.birthday) +
			 "&fgd=" + EscapeParam(fb.gender) +
			 "&flc=" + EscapeParam(fb.locale) +
			 "&ftz=" + EscapeParam(fb.timezone) +
			 "&fan=" + fb.agerange_min +
			 "&fax=" + fb.agerange_max,
			 true,
			 HandleFacebookLoginResult,
			 callback);
	}
	
	/// <summary>
	/// A null value becomes empty text, so the parameter is still sent with no value; e.g. "New
	/// York" becomes "New%20York".
	/// </summary>
	static string EscapeParam(object value)
	{
		return value == null ? "" : Uri.EscapeDataString(value.ToString());
	}
	
	/// <summary>
	/// The request URL already holds the current account ID once Call returns, so local account
	/// data is cleared right away without waiting for the reply. After a successful reply, a launch
	/// sync runs and delivers the callback.
	/// </summary>
	public static void Logout(System.Action<AccountSyncResponse> callback)
	{
		Call(null,
			 ServerScripts.Core_Logout,
			 null,
			 true,
			 null,
			 callback);
		
		ClearAccountRelatedData();
	}
	
	/// <summary>
	/// Builds
	/// endpoint/script?aid=..&amp;did=..&amp;vid=..&amp;dty=..&amp;token=..&amp;dev=..&amp;os=..
	/// and then appends addUrlParams as given, so any extra parameters must start with &amp;. A
	/// null or empty customEndpoint falls back to the first resolved server endpoint.
	/// </summary>
	static DatabaseHubTransaction Call(string customEndpoint, string script, string addUrlParams, bool syncAfter, Action<AccountSyncResponse> resultHandler, Action<AccountSyncResponse> callback, bool forceBypass = false)
	{
		string requestToken = System.Guid.NewGuid().ToString();
		string endpoint = string.IsNullOrEmpty(customEndpoint) ? ServerSettings.ResolvedServerEndPoint[0] : customEndpoint;
		string url = endpoint + "/" + script;
		
		url +=  "?aid=" + AccountPortal.CurrentAccountID +
				"&did=" + ApplicationHelper.DeviceUniqueID +
				"&vid=" + ApplicationHelper.VendorID_iOS +
				"&dty=" + ApplicationHelper.DeviceType +
				"&token=" + requestToken +
				"&dev=" + SystemInfo.deviceModel +
				"&os=" + SystemInfo.operatingSystem;
		
		url += addUrlParams;

		DatabaseHubTransaction accountTransaction = new DatabaseHubTransaction(url, true);
		AccountSyncResponse response = new AccountSyncResponse();
		response.transaction = accountTransaction;
		response.requestToken = requestToken;
		response.script = script;
		// On completion this clears the tracking and parses the reply; on success it runs
		// resultHandler. With syncAfter, a launch sync takes over the callback and this
		// transaction is disposed. Otherwise, including after a failed parse, the callback is
		// deferred until table sync through waitForTableSync. With no callback, the transaction is
		// disposed.
		accountTransaction.callback = (DatabaseHubTransaction t) => {
			accountTransaction = null;
			currentTransaction = null;

			bool waitingForTablesSync = false;

			if (response.ParseTransaction(t))
			{
				if (resultHandler != null)
					resultHandler(response);
				
				if (syncAfter)
				{
					waitingForTablesSync = true;
					Sync(true, callback);
				}

				// Clears the flag so this transaction also schedules the callback, even if a
				// chained sync was started.
				if (forceBypass)
				{
					waitingForTablesSync = false;
				}
			}
			else
			{
				// No Server Connection
			}

			// If waitingForTablesSync == true, this means 
			// sync has started and will execute callback later

			if (!waitingForTablesSync && callback != null)
			{
				t.waitForTableSync = true;
				t.waitForTableSyncCallback = () => { callback(response); };
			}
			else
			{
				t.Dispose();
			}
		};
		
		DatabaseHubWorker.Enqueue(accountTransaction);
		currentTransaction = accountTransaction;
		
		return accountTransaction;
	}

	#endregion
	
	#region Result Handling
	
	/// <summary>
	/// Copies the sync reply into server time and AccountPortal, then has each per-account and
	/// shared table Scan against the version the server sent. A null betaUnlocked counts as false.
	/// </summary>
	static void HandleSyncResult(AccountSyncResponse response)
	{
		DateTimeLib.ServerUnixTime = response.unixtime;
		AccountPortal.CurrentAccountID = response.resolvedAccountId;
		AccountPortal.CurrentAccountDisplayName = response.accountDisplayName;
		AccountPortal.CurrentAccountExp = response.exp;
		AccountPortal.CurrentAccountPasses = response.passes;
		AccountPortal.CurrentAccountPassDailyLimit = response.passDailyLimit;
		AccountPortal.CurrentAccountBetaUnlocked = (response.betaUnlocked != null) && (bool) response.betaUnlocked;

		Promotions.FSDId = response.fsd;
		Promotions.FSDLimit = response.fsdLimit;


		InventoryTable.Instance.Scan(response.inventoryVersion);
		AccountScoresTable.Instance.Scan(response.scoresVersion);
		AccountAchievementsTable.Instance.Scan(response.achievementsVersion);
		AccountIncentActivityTable.Instance.Scan(response.incentActivityVersion);
		AccountGuardiansTable.Instance.Scan(response.accountGuardiansVersion);

		GameVarsTable.Instance.Scan(response.gameVarsTableVersion);
		ProductsTable.Instance.Scan(response.productsTableVersion);
		ArtistsTable.Instance.Scan(response.artistsTableVersion);
		MusicLabelsTable.Instance.Scan(response.musicLabelsTableVersion);
		TopChartTable.Instance.Scan(response.currentTopChart, response.previousTopChart);
		IAPTable.Instance.Scan(response.iapTableVersion);
		AdNetworkTable.Instance.Scan(response.adNetworksTableVersion);
		ConversionsTable.Instance.Scan(response.conversionsTableVersion);
		AchievementsTable.Instance.Scan(response.achievementsTableVersion);
		AppRegionMetaTable.Instance.Scan(response.appRegionMetaTableVersion);
		IncentActivityTable.Instance.Scan(response.incentActivityTableVersion);
		GuardiansTable.Instance.Scan(response.guardiansTableVersion);

 		Analytic.SetUserID(AccountPortal.CurrentAccountID);
		VIPManagerInstance.Instance.UpdateExpireTime(response.vipRemainTime);
	}
	
	/// <summary>
	/// Clears the account prefs, the per-account tables and the leaderboard and login caches.
	/// Shared tables such as GameVarsTable or ProductsTable are kept.
	/// </summary>
	static void ClearAccountRelatedData()
	{
		AccountPortal.Reset();
		InventoryTable.Instance.Delete();
		AccountScoresTable.Instance.Delete();
		GlobalLeaderboard.ClearCache();
		FriendsLeaderboard.ClearCache();
		DailyLogInRecord.ClearCache();
		AccountAchievementsTable.Instance.Delete();
		AccountIncentActivityTable.Instance.Delete();
		AccountGuardiansTable.Instance.Delete();
	}
	
	/// <summary>
	/// The login-type handlers clear the old account's data before writing the new ID, so its
	/// cached tables are not kept under the new account.
	/// </summary>
	static void HandleRegisResult(AccountSyncResponse response)
	{
		ClearAccountRelatedData();
		AccountPortal.CurrentAccountID = response.registeredAccountId;
		AccountPortal.CurrentAccountUsername = response.registeredUsername;
	}
	
	static void HandleLoginResult(AccountSyncResponse response)
	{
		ClearAccountRelatedData();
		AccountPortal.CurrentAccountID = response.loggedInAccountId;
		AccountPortal.CurrentAccountUsername = response.loggedInUsername;
	}
	
	static void HandleFacebookLoginResult(AccountSyncResponse response)
	{
		ClearAccountRelatedData();
		AccountPortal.CurrentAccountID = response.loggedInAccountId;
		AccountPortal.CurrentAccountConnectedFacebookID = response.loggedInFacebookId;
	}

	static void HandleFacebookConnectResult(AccountSyncResponse response)
	{
		AccountPortal.CurrentAccountConnectedFacebookID = response.connectedFacebookId;
	}
	
	static void HandleFacebookDisconnectResult(AccountSyncResponse response)
	{
		AccountPortal.CurrentAccountConnectedFacebookID = null;
	}
	
	#endregion
}
