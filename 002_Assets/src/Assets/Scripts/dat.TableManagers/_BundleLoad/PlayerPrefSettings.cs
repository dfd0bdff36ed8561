/*
 * Wraps Unity PlayerPrefs with a mirror in PlayerSettingsTable. Every setter writes the value to
 * PlayerPrefs and records its string form in the table. Every getter returns the stored value only
 * when the table verifies it against that string, and falls back to the default otherwise. Floats
 * use the "0.0000" format on both sides so the strings compare alike.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PlayerPrefSettings
{
	public static bool IsString(string key)
	{
		string val = PlayerPrefs.GetString(key, null);
		return PlayerSettingsTable.Instance.Verify(key, val);
	}

	public static bool IsInt(string key)
	{
		// A missing key reads as 0 here, so verification checks "0".
		int val = PlayerPrefs.GetInt(key);
		return PlayerSettingsTable.Instance.Verify(key, val.ToString());
	}

	public static bool IsFloat(string key)
	{
		float val = PlayerPrefs.GetFloat(key);
		return PlayerSettingsTable.Instance.Verify(key, val.ToString("0.0000"));
	}

	public static System.Object Get(string key)
	{
		// Tries string, then int, then float; the first type the table verifies wins.
		if (IsString(key))
		{
			return GetString(key, null);
		}
		else if (IsInt(key))
		{
			return GetInt(key, 0);
		}
		else if (IsFloat(key))
		{
			return GetFloat(key, 0.0f);
		}
		else
		{
			return null;
		}
	}

	public static string GetString(string key, string defaultValue = null)
	{
		string val = PlayerPrefs.GetString(key, defaultValue);
		bool isVerified = PlayerSettingsTable.Instance.Verify(key, val);
		return (isVerified) ? (val) : (defaultValue);
	}

	public static int GetInt(string key, int defaultValue)
	{
		int val = PlayerPrefs.GetInt(key, defaultValue);
		bool isVerified = PlayerSettingsTable.Instance.Verify(key, val.ToString());
		// For example, if PlayerPrefs holds 5 but the table recorded "4", the default is returned.
		return (isVerified) ? (val) : (defaultValue);
	}

	public static float GetFloat(string key, float defaultValue = 0f)
	{
		float val = PlayerPrefs.GetFloat(key, defaultValue);
		// 0.12345 is checked as "0.1235", the same rounding SetFloat records.
		bool isVerified = PlayerSettingsTable.Instance.Verify(key, val.ToString("0.0000"));
		return (isVerified) ? (val) : (defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
		PlayerSettingsTable.Instance.Record(key, value, true);
	}

	public static void SetInt(string key, int value, bool save=true)
	{
		PlayerPrefs.SetInt(key, value);
		if (save)
			PlayerPrefs.Save();
		// With save false, PlayerPrefs is not flushed and Record gets false too; call Save later
		// to persist both.
		PlayerSettingsTable.Instance.Record(key, value.ToString(), save);
	}

	public static void SetFloat(string key, float value)
	{
		PlayerPrefs.SetFloat(key, value);
		PlayerPrefs.Save();
		PlayerSettingsTable.Instance.Record(key, value.ToString("0.0000"), true);
	}

	public static bool WrapGetBool(string key, bool defaultValue = false)
	{
		int intValue = (defaultValue) ? (1) : (0);
		// Only a verified 1 reads as true; any other value is false.
		return (GetInt(key, intValue) == 1) ? (true) : (false);
	}

	public static void WrapSetBool(string key, bool value)
	{
		int intValue = (value) ? (1) : (0);
		SetInt(key, intValue, true);
	}

	public static int WrapGetPositiveInt(string key, int defaultValue)
	{
		return GetInt(key, defaultValue);
	}

	public static void WrapSetPositiveInt(string key, int value)
	{
		// Zero or negative removes the key, so later reads give the default.
		if (value > 0)
		{
			SetInt(key, value, true);
		}
		else
		{
			DeleteKey(key);
		}
	}

	public static string WrapGetString(string key, string defaultValue)
	{
		return GetString(key, defaultValue);
	}

	public static void WrapSetString(string key, string value)
	{
		// Null or empty removes the key instead of storing it.
		if (!string.IsNullOrEmpty(value))
		{
			SetString(key, value);
		}
		else
		{
			DeleteKey(key);
		}
	}

	public static void DeleteKey(string key, bool save=true)
	{
		PlayerPrefs.DeleteKey(key);
		if(save)
			PlayerPrefs.Save();
		PlayerSettingsTable.Instance.DeleteKey(key, save);
	}

	public static void Save()
	{
		PlayerPrefs.Save();
		PlayerSettingsTable.Instance.SaveCacheFile();
	}

	public static void DeleteKeysWithPrefix(string prefix)
	{
		// Matches are queued and deleted after the loop, so nothing is removed while the table's
		// items are enumerated.
		var keyQueue = new Queue<DdbItem>();
		foreach (var item in PlayerSettingsTable.Instance.ddbTable.Items)
		{
			if (item.GetHashKey().StartsWith(prefix))
			{
				keyQueue.Enqueue(item);
			}
		}
		while (keyQueue.Count > 0)
		{
			DeleteKey(keyQueue.Dequeue().GetHashKey());
		}
	}

	public static string[] GetKeysWithPrefix(string prefix)
	{
		var keys = new List<string>();
		// Keys come from the table only, not from PlayerPrefs.
		foreach (var item in PlayerSettingsTable.Instance.ddbTable.Items)
		{
			string hashKey = item.GetHashKey();
			if (hashKey.StartsWith(prefix))
			{
				keys.Add(hashKey);
			}
		}
		return keys.ToArray();
	}

	public static bool HasKey(string key)
	{
		return PlayerSettingsTable.Instance.HasKey(key) && PlayerPrefs.HasKey(key);
	}
}
