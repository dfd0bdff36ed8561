/*
 * Setup registers each subclass instance in a static list, which LoadAll, UnloadAll and the
 * account-table methods walk. A table keeps its content in ddbTable and its version in
 * recordedTableVersion. Both go to a binary cache file: the version string first, then the table,
 * then subclass data. A scan requests pages one after another into a fresh DdbTable. It swaps that
 * table in, records the version and saves the cache only after the last page. A failed page raises
 * Scan_Fail and keeps the old content.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

// A server table kept in a DdbTable: scanned page by page from its host script, cached on disk with its version.
public class TableBase
{
	/// <summary>
	/// This holds every table set up, in setup order; no shown code removes entries.
	/// </summary>
	static readonly List<TableBase> tables = new List<TableBase>();

	public DdbTable ddbTable;
	public string recordedTableVersion;
	public event Action Scan_Fail;

	string hostScript;
	string cacheFile;
	string scanningVersion;
	DatabaseHubTransaction transaction;

	public bool IsTransacitoning { get { return transaction != null; } }

	bool IsAccountTable { get { return ddbTable.HashKeyName == "AccountId"; } }

	string CachePath { get { return Path.Combine(ClientSettings.CacheTablesLocation, cacheFile); } }

	public static bool IsAnyTableTransactioning
	{
		get { return tables.Exists(t => t.IsTransacitoning); }
	}

	protected void Setup(string hostScript, string cacheFile, string tableName, string hashKey, string rangeKey = null)
	{
		this.hostScript = hostScript;
		this.cacheFile = cacheFile;
		ddbTable = new DdbTable(tableName, hashKey, rangeKey);
		tables.Add(this);
	}

	// Every table is set up by its static constructor: run them all, then read each cache.
	public static void LoadAll()
	{
		// Static constructors of subclasses call Setup, so forcing them to run fills tables before
		// any cache is read. RunClassConstructor does nothing for a type that is already
		// initialized.
		foreach (Type type in typeof(TableBase).Assembly.GetTypes())
		{
			if (type.IsSubclassOf(typeof(TableBase)))
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
		}
		foreach (TableBase table in tables)
			table.LoadCacheFile();
	}

	public static void UnloadAll()
	{
		foreach (TableBase table in tables)
			table.Unload();
	}

	public static void UnloadAccountTables()
	{
		foreach (TableBase table in tables)
		{
			if (table.IsAccountTable)
				table.Unload();
		}
	}

	public static void DeleteAccountTables()
	{
		foreach (TableBase table in tables)
		{
			if (table.IsAccountTable)
				table.Delete();
		}
	}

	void Unload()
	{
		// Aborting and then dropping the transaction makes the callback's t != transaction check
		// ignore any late answer.
		if (transaction != null)
			transaction.Abort();
		transaction = null;
		ddbTable.Clear();
		recordedTableVersion = null;
	}

	public void Delete()
	{
		Unload();
		CustomDelete();
		// When CacheTablesLocation is null there is no cache folder, so no file is touched.
		if (ClientSettings.CacheTablesLocation != null && File.Exists(CachePath))
			File.Delete(CachePath);
	}

	public void SaveCacheFile()
	{
		if (ClientSettings.CacheTablesLocation == null)
			return;
		Directory.CreateDirectory(ClientSettings.CacheTablesLocation);
		using (BinaryWriter writer = new BinaryWriter(File.Create(CachePath)))
		{
			// An empty string stands for no version; LoadCacheFile turns it back into null.
			writer.Write(recordedTableVersion ?? string.Empty);
			ddbTable.SerializeTo(writer);
			CustomSave(writer);
		}
	}

	void LoadCacheFile()
	{
		if (ClientSettings.CacheTablesLocation == null || !File.Exists(CachePath))
			return;
		try
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(CachePath)))
			{
				string version = reader.ReadString();
				ddbTable.Clear();
				ddbTable.DeserializeFrom(reader);
				CustomLoad(reader);
				recordedTableVersion = version.Length > 0 ? version : null;
			}
			// When a subclass reports through CustomNeedRecover that its loaded data is unusable,
			// the table and its file are deleted.
			if (CustomNeedRecover)
				Delete();
		}
		catch (Exception e)
		{
			Debug.LogWarning(ddbTable.TableName + " : cache unreadable, " + e.Message);
			// Any read error, such as a short or foreign file, drops the table and deletes the
			// file, and the null version then lets the next scan run.
			Delete();
		}
	}

	public void Scan()
	{
		Scan(null);
	}

	// Scans the table unless the given version is the one already held.
	public void Scan(string version)
	{
		// Only one scan runs at a time; a call during a scan is ignored, not queued.
		if (hostScript == null || IsTransacitoning)
			return;
		// A held version skips the scan only when the subclass agrees; for example, recorded "v2"
		// and a request for "v2" return here if CustomScanFilter is true. A null version never
		// skips for this reason.
		if (version != null && version == recordedTableVersion && CustomScanFilter())
			return;
		// Per-account tables wait until an account id is known.
		if (IsAccountTable && string.IsNullOrEmpty(AccountPortal.CurrentAccountID))
			return;
		scanningVersion = version;
		// Pages collect into a new empty table with the same name and keys, so readers see the old
		// content until the scan completes.
		RequestPage(null, null, new DdbTable(ddbTable.TableName, ddbTable.HashKeyName, ddbTable.RangeKeyName));
	}

	void RequestPage(string lastHash, string lastRange, DdbTable result)
	{
		string requestToken = Guid.NewGuid().ToString();
		string url = ServerSettings.ResolvedServerEndPoint[0] + "/" + hostScript +
			"?tn=" + ddbTable.TableName +
			"&hk=" + ddbTable.HashKeyName +
			"&aid=" + AccountPortal.CurrentAccountID +
			"&token=" + requestToken;
		if (lastHash != null)
			url += "&lh=" + lastHash + "&lr=" + lastRange;

		GenericScanResponse response = new GenericScanResponse();
		response.requestToken = requestToken;
		response.script = hostScript;
		transaction = new DatabaseHubTransaction(url, true);
		response.transaction = transaction;
		transaction.callback = t =>
		{
			t.Dispose();
			// Answers from a transaction that Unload aborted, or that has since been replaced, are
			// ignored.
			if (t != transaction)
				return;
			// A negative AppendResult counts as a failure, like a failed parse: the collected
			// pages are dropped and ddbTable stays as it was.
			if (!response.ParseTransaction(t) || result.AppendResult(response.json) < 0)
			{
				transaction = null;
				Debug.LogWarning(ddbTable.TableName + " : scan failed, " + response.errorMessage);
				if (Scan_Fail != null)
					Scan_Fail();
				return;
			}
			if (response.hasNext == true)
			{
				RequestPage(response.lastHash, response.lastRange, result);
				return;
			}
			transaction = null;
			ddbTable = result;
			// The new table and version are in place before OnScanSuccess runs and before they are
			// written to the cache.
			recordedTableVersion = scanningVersion;
			OnScanSuccess();
			SaveCacheFile();
		};
		DatabaseHubWorker.Enqueue(transaction);
	}

	protected virtual void OnScanSuccess()
	{
	}

	protected virtual void CustomDelete()
	{
	}

	protected virtual void CustomSave(BinaryWriter writer)
	{
	}

	protected virtual void CustomLoad(BinaryReader reader)
	{
	}

	/// <summary>
	/// When a subclass returns false, every versioned scan runs even if the version matches.
	/// </summary>
	protected virtual bool CustomScanFilter()
	{
		return true;
	}

	protected virtual bool CustomNeedRecover
	{
		get { return false; }
	}
}
