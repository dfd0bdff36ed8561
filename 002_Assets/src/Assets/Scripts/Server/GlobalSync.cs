using UnityEngine;
using System;

// Brings the client up to date with the server: resolves the server and starts the locale if nothing did yet
// (a saved region skips both at start), syncs the account, then waits for the tables it rescans.
// A failure offers a retry; cancelling goes on with the cached data.
public class GlobalSync : MonoBehaviour
{
	enum Stage { Idle, Resolving, Syncing }

	static bool launchSynced;

	Stage stage = Stage.Idle;
	Action done;
	int tableTransactions;

	public bool IsSyncing { get { return stage != Stage.Idle; } }

	public bool IsConnecting { get { return stage == Stage.Resolving || (stage == Stage.Syncing && AccountSync.IsTransactioning); } }

	bool IsUpdatingTables { get { return stage == Stage.Syncing && !AccountSync.IsTransactioning; } }

	public string DisplayText
	{
		get
		{
			if (Locale.Strings == null)
				return null;
			return IsUpdatingTables ? Locale.Strings.homeUpdating : Locale.Strings.homeConnecting;
		}
	}

	public float Progress()
	{
		if (stage == Stage.Idle)
			return 1f;
		if (!IsUpdatingTables)
			return stage == Stage.Resolving ? 0f : 0.25f;
		tableTransactions = Math.Max(tableTransactions, DatabaseHubWorker.TransactionsCount);
		return 0.5f + 0.5f * (1f - (float)DatabaseHubWorker.TransactionsCount / Math.Max(1, tableTransactions));
	}

	public void Sync(Action done)
	{
		this.done = done;
		if (Locale.Strings == null)
			LocaleSetting.Init(AppRegionMeta.SelectedAppRegionId);
		if (string.IsNullOrEmpty(ServerSettings.ResolvedServerEndPoint[0]))
		{
			stage = Stage.Resolving;
			ServerResolve.Start(SyncAccount, Fail);
		}
		else
		{
			SyncAccount();
		}
	}

	void SyncAccount()
	{
		stage = Stage.Syncing;
		AccountSync.Sync(!launchSynced, r =>
		{
			if (r.ok)
			{
				launchSynced = true;
				Finish();
			}
			else
			{
				Fail(r.errorMessage);
			}
		});
	}

	void Fail(string errorMessage)
	{
		Debug.LogWarning("GlobalSync : " + errorMessage);
		MsgBox.RetryCancel(Locale.Strings.connectionFailed, Locale.Strings.connectionFailed_msg, () => Sync(done), Finish);
	}

	void Finish()
	{
		stage = Stage.Idle;
		tableTransactions = 0;
		if (done != null)
			done();
	}
}
