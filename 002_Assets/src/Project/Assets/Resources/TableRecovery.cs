using UnityEngine;
using System;
using System.Collections.Generic;

// Scans the given tables again when they are empty (or always, with rescan) and reports once all have answered:
// true when none failed and none is left empty.
public class TableRecovery : MonoBehaviour
{
	List<TableBase> tables;
	Action<bool> callback;
	bool failed;

	public static void TryRecover(Action<bool> callback, bool rescan, params TableBase[] tables)
	{
		TableRecovery recovery = new GameObject(typeof(TableRecovery).Name).AddComponent<TableRecovery>();
		recovery.callback = callback;
		recovery.tables = new List<TableBase>(tables);
		foreach (TableBase table in recovery.tables)
		{
			if (rescan || table.ddbTable.Items.Count == 0)
			{
				table.Scan_Fail += recovery.OnScanFail;
				table.Scan();
			}
		}
	}

	void OnScanFail()
	{
		failed = true;
	}

	void Update()
	{
		if (tables.Exists(t => t.IsTransacitoning))
		{
			return;
		}
		foreach (TableBase table in tables)
		{
			table.Scan_Fail -= OnScanFail;
		}
		Destroy(gameObject);
		if (callback != null)
		{
			callback(!failed && !tables.Exists(t => t.ddbTable.Items.Count == 0));
		}
	}
}
