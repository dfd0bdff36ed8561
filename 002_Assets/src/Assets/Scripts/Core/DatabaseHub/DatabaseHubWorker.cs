/*
 * Enqueue only adds to a static queue. Each frame, Update starts the head transaction when none is
 * current and advances the current one. When it finishes, current is cleared before the callback
 * runs, so the next transaction starts on a later frame. Transactions flagged waitForTableSync are
 * then held until no table is syncing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Runs the queued DatabaseHubTransactions one at a time and hands each result to its callback.
public class DatabaseHubWorker : MonoBehaviour
{
	static Queue<DatabaseHubTransaction> transactions_queue = new Queue<DatabaseHubTransaction>();
	static DatabaseHubTransaction current;
	static List<DatabaseHubTransaction> waitingForTableSync = new List<DatabaseHubTransaction>();

	public static bool HasTransaction
	{
		// Unlike TransactionsCount, this also counts transactions still waiting for table sync.
		get { return current != null || transactions_queue.Count > 0 || waitingForTableSync.Count > 0; }
	}

	public static int TransactionsCount
	{
		get { return transactions_queue.Count + (current != null ? 1 : 0); }
	}

	public static void Enqueue(DatabaseHubTransaction transaction)
	{
		transactions_queue.Enqueue(transaction);
	}

	void Awake()
	{
		transactions_queue.Clear();
		waitingForTableSync.Clear();
		current = null;
	}

	void Update()
	{
		if (current == null && transactions_queue.Count > 0)
		{
			current = transactions_queue.Dequeue();
			// A transaction already done, for example one aborted while queued, is not started,
			// but its callback still runs.
			if (!current.IsDone)
				current.Start();
		}
		if (current != null)
		{
			DatabaseHubTransaction transaction = current;
			transaction.Update();
			if (transaction.IsDone)
			{
				current = null;
				if (transaction.callback != null)
				{
					try
					{
						transaction.callback(transaction);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				if (transaction.waitForTableSync)
					waitingForTableSync.Add(transaction);
			}
		}
		if (waitingForTableSync.Count > 0 && !TableBase.IsAnyTableTransactioning)
		{
			DatabaseHubTransaction[] synced = waitingForTableSync.ToArray();
			waitingForTableSync.Clear();
			foreach (DatabaseHubTransaction transaction in synced)
			{
				if (transaction.waitForTableSyncCallback != null)
					transaction.waitForTableSyncCallback();
			}
		}
	}
}
