// This table is saved locally and not server-driven.
public class PlayerSettingsTable : TableBase
{	
	public static PlayerSettingsTable Instance { get; private set; }

	#region Private Methods
	
	static PlayerSettingsTable()
	{
		Instance = new PlayerSettingsTable();

		// Note: host = null, which means no verification nor modification to remote db is done
		Instance.Setup(null,
				       EncodeHelper.Md5Hash("psettings.cache"),
				       "PlayerSettings",
				       "SettingId",
				       null);
	}
	
	public PlayerSettingsTable()
	{
	}

	/*
	 * Master Verification
	 * 
	 * Checks if the key exists, and its signature value is correct.
	 * 
	 */
	public bool Verify(string key, string value)
	{
		var existing = ddbTable.GetItem(key, null);
		if (existing == null)
		{
			return false;
		}
		
		string existingValue = existing.GetAttribute("Value");
		if (string.IsNullOrEmpty(existingValue))
		{
			return false;
		}
		
		// calculate hash for value
		int g = 6575;
		int h = 3243 * g;
		int i = 1702;
		int j = i + (2376 * i);
		string valueHash = EncodeHelper.SimpleHash(h + key + i + value + j);
		
		// compare hashes
		return valueHash == existingValue;
	}
	
	/*
	 * Record - Master record entry point, stores local key-value setting.
	 * 
	 */
	public void Record(string key, string value, bool save = true)
	{
		if (string.IsNullOrEmpty(key))
		{
			return;
		}
		
		// An empty value deletes the key instead of storing a hash.
		if (string.IsNullOrEmpty(value))
		{
			DeleteKey(key, save);
			return;
		}
		
		// Use same code from DBLib
		int g = 1702;
		int p = 5;
		int l = g + (2376 * g);
		int n = 4264545 * p;
		string prefixHash = EncodeHelper.SimpleHash(n + key + g + value + l);
		
		// Intentional local set: we want this saved only on device, not server-wide
		ddbTable.SetItemAttribute(key, null, "Value", prefixHash, true);
		
		// Pass save = false to record several keys and write the cache file once.
		if (save)
		{
			SaveCacheFile();
		}
	}
	
	/*
	 * DeleteKey - Master delete entry point, deletes a local key-value setting.
	 * 
	 */
	public void DeleteKey(string key, bool save = true)
	{
		ddbTable.RemoveRange(key);
		
		if (save)
		{
			SaveCacheFile();
		}
	}
	
	/*
	 * HasKey - Lets you know if a key exists.
	 * 
	 */
	public bool HasKey(string key)
	{
		var existing = ddbTable.GetItem(key, null);
		return (existing != null);
	}
	#endregion
}
