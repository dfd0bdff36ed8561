/*
 * Serves named game variables from a cached table keyed by variable name, resolving each name to
 * the most specific variant present. GetValue tries a versioned key, then a platform key, then the
 * bare name; the version suffix comes from GetVersions and GetVersionSuffix, matched against the
 * bundle version code. GetLocalizedValue, GetValueInt, GetValueYesNo and IsValidAdnetwork all
 * build on GetValue. The SongLevelLock variable holds JSON that is decoded once and kept in
 * cachedSongLockJson until the next successful scan clears it, and SongRequireLevel picks a level
 * list from it by lane, difficulty and region.
 */
using System;
using System.Collections.Generic;

public class GameVarsTable : TableBase
{
	public static GameVarsTable Instance { get; private set; }
	
	static GameVarsTable()
	{
		Instance = new GameVarsTable();

		Instance.Setup(ServerScripts.Core_GenericScan,
				       EncodeHelper.Md5Hash("gamevars.cache"),
				       "GameVars",
				       "GameVarName",
				       null);
	}
	
	public GameVarsTable()
	{
	}

	string GetRawValue(string key)
	{
		DdbItem item = ddbTable.GetItem(key, null);
		if (item == null)
		{
			return null;
		}

		return item.GetAttribute("Value");
	}

	List<int> GetVersions(string key)
	{
		List<int> result = new List<int>();

		foreach(DdbItem item in ddbTable.Items)
		{
			string name = item.GetHashKey();
			// A prefix match: any name that starts with key and ends in "_<number>" contributes
			// that number. For example, key "Ads_Android" with items "Ads_Android_40" and
			// "Ads_Android_52" gives [40, 52].
			if(name.StartsWith(key))
			{
				string[] parts = name.Split('_');
				if(parts.Length > 1)
				{
					string part = parts[parts.Length-1];

					int version;
					if(int.TryParse(part, out version))
					{
						result.Add(version);
					}
				}
			}
		}

		result.Sort();

		return result;
	}

	string GetVersionSuffix(string key)
	{
		List<int> availableVersions = GetVersions(key);

		int appropriateVersion = int.MaxValue;
		for(int i=availableVersions.Count-1; i>=0; i--)
		{
			// Keeps the smallest version that is at least the bundle code: with [40, 52] and code
			// 45 the result is 52, giving "_52"; with code 60 none qualifies and null is returned.
			if((int)SoftwareVersion.bundleVersionCode <= availableVersions[i] && appropriateVersion > availableVersions[i])
				appropriateVersion = availableVersions[i];
		}

		return appropriateVersion == int.MaxValue ? null : "_" + appropriateVersion;
	}
	
	public string GetValue(string key)
	{
		// A null version suffix concatenates as nothing, so keyVersioned then equals
		// keyPlatformed. Example: key "Foo" yields "Foo_Android_52", "Foo_Android" and "Foo".
		string keyVersioned = key + GetPlatformSuffix() + GetVersionSuffix(key + GetPlatformSuffix());
		string keyPlatformed = key + GetPlatformSuffix();
		string keyRaw = key;

		// priority is version -> platform -> raw

		string value = GetRawValue(keyVersioned);
		// Empty values count as absent, so an empty entry falls through to the next, less specific
		// key.
		if(!string.IsNullOrEmpty(value))
		{
			return value;
		}

		value = GetRawValue(keyPlatformed);
		if(!string.IsNullOrEmpty(value))
		{
			return value;
		}

		value = GetRawValue(keyRaw);
		if(!string.IsNullOrEmpty(value))
		{
			return value;
		}


		return null;
	}

	/// <summary>
	/// The language code goes before the platform and version suffixes, so for a code FR, "Title"
	/// first tries "Title_FR_Android_&lt;n&gt;", then "Title_FR_Android", then "Title_FR".
	/// </summary>
	public string GetLocalizedValue(string key)
	{
		// fetch localized value, i.e. rendered_text_EN
		string localizedValue = GetValue(key + "_" + LocaleSetting.ActiveLanguage);
		if (!string.IsNullOrEmpty(localizedValue))
		{
			return localizedValue;
		}
		
		// if no localized value, fall back to EN
		localizedValue = GetValue(key + "_EN");
		if (!string.IsNullOrEmpty(localizedValue))
		{
			return localizedValue;
		}
		
		// otherwise return non-localized value
		return GetValue(key);
	}
	
	public int? GetValueInt(string key)
	{
		string val = GetValue(key);
		if (string.IsNullOrEmpty(val))
		{
			return null;
		}
		
		int value;
		// Non-numeric text gives null, not 0.
		if (!Int32.TryParse(val, out value))
		{
			return null;
		}
		
		return value;
	}
	
	
	public bool GetValueYesNo(string key)
	{
		string val = GetValue(key);
		if (string.IsNullOrEmpty(val))
		{
			return false;
		}
		
		// Only an exact "Yes" is true; "yes" or "true" give false.
		return (val == "Yes");
	}
	
	public bool IsValidAdnetwork(AdNetworkType adnetwork)
	{
		// check if user's bundle version is supported
		string minBundleVer = GetValue(adnetwork + "_MinBundleVersion");
		int bundleVer;
		// The enum name forms the key prefix. A missing or non-numeric minimum sets no lower
		// bound; with a minimum of 50 and a bundle code of 45, the network is rejected.
		if (!string.IsNullOrEmpty(minBundleVer) && int.TryParse(minBundleVer, out bundleVer))
		{
			if ((int)SoftwareVersion.bundleVersionCode < bundleVer)
			{
				return false;
			}
		}
		
		// check if user's bundle version is unsupported
		string ignoreBundleVers = GetValue(adnetwork + "_IgnoreBundleVersions");
		if (!string.IsNullOrEmpty(ignoreBundleVers))
		{
			// Expects a comma list such as "41,45"; an entry equal to the bundle code rejects the
			// network, and unparsable entries are skipped.
			string[] versions = ignoreBundleVers.Split(',');
			foreach (string item in versions)
			{
				int ignoreBundleVer;
				if (int.TryParse(item, out ignoreBundleVer) && ignoreBundleVer == (int)SoftwareVersion.bundleVersionCode)
				{
					return false;
				}
			}
		}
		
		return true;
	}

	public string GetPlatformSuffix()
	{
		// Returns "_Android" whatever the running platform.
		return "_Android";
	}
	
	#region SongLevelLock
	
	Dictionary<string, object> cachedSongLockJson;	// song level data is HUGE so we cache it temporarily here
	
	protected override void OnScanSuccess()
	{
		base.OnScanSuccess();
		
		// Clearing the cache makes the next SongRequireLevel decode the refreshed value.
		cachedSongLockJson = null;
	}
	
	// Checks if user's level is less than song level's level
	// If true, song level should be locked
	public bool IsSongLevelLock(int userLevel, int songLevel, Lane lane, Difficulty difficulty)
	{
		// Negative arguments are invalid
		if (userLevel < 0 || songLevel < 0)
		{
			// Negative input reports as unlocked.
			return false;
		}
		
		int reqLevel = SongRequireLevel(songLevel, lane, difficulty);						
		// With no lock data reqLevel is 0, so no user level of 0 or more is locked.
		bool isLocked = userLevel < reqLevel;	// locked when user level is less than req level
		
		return isLocked;
	}
	
	public int SongRequireLevel(int songLevel, Lane lane, Difficulty difficulty)
	{
		// SongLevelLock / "region1_{lane}_{difficulty}":[293, 563, ...]
		
		Dictionary<string, object> songLockJson = cachedSongLockJson ?? MiniJSON.Deserialize(GetRawValue("SongLevelLock")) as Dictionary<string, object>;
		// The raw "SongLevelLock" value is read without platform or version suffixes. If it is not
		// a JSON object, 0 is returned and nothing is cached, so decoding is retried on every
		// call.
		if (songLockJson == null)
		{
			return 0;
		}
		
		cachedSongLockJson = songLockJson;
		
		// keys in order of precedence
		var keyPriorityList = new []
		{
			GameModeKeys.GetModeDiffcultyString(lane, difficulty) + "_" + AppRegionMeta.Active.appRegionId,
			difficulty.ToString() + "_" + AppRegionMeta.Active.appRegionId,
			"all_" + AppRegionMeta.Active.appRegionId,
			GameModeKeys.GetModeDiffcultyString(lane, difficulty),
			difficulty.ToString(),
			"all"
		};
		
		string keyFormatChosen = null;
		// The first key present in priority order wins; a region-specific key beats the same key
		// without region.
		foreach (var keyFormat in keyPriorityList)
		{
			if (songLockJson.ContainsKey(keyFormat))
			{
				keyFormatChosen = keyFormat;
				break;
			}
		}
		
		if (string.IsNullOrEmpty(keyFormatChosen))
		{
			return 0;
		}
		
		var keyLevelReqList = songLockJson[keyFormatChosen] as List<object>;
		// songLevel indexes the chosen list and entries must be long, the type the JSON parser
		// gives whole numbers. Example: for [0, 5, 12], songLevel 2 gives 12 and songLevel 3 gives
		// 0.
		if (keyLevelReqList == null || keyLevelReqList.Count <= songLevel || !(keyLevelReqList[songLevel] is long))
		{
			return 0;
		}
		
		return (int)((long)keyLevelReqList[songLevel]);
	}	
	#endregion
}
