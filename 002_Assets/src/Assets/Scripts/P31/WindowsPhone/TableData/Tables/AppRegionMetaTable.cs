public class AppRegionMetaTable : TableBase
{
	public static AppRegionMetaTable Instance { get; private set; }
	
	static AppRegionMetaTable()
	{
		Instance = new AppRegionMetaTable();
		
		Instance.Setup(
			ServerScripts.Core_GenericScan,
			EncodeHelper.Md5Hash("appregionmeta.cache"),
			"AppRegionMeta",
			"AppRegionId",
			null);
	}
	
	public AppRegionMetaTable()
	{
	}
	
	/// <summary>
	/// Get full metadata item.
	/// NOTE: may return null
	/// </summary>
	public DdbItem GetAppRegionMeta(string appRegionId)
	{
		return ddbTable.GetItem(appRegionId, null);
	}
	
	/// <summary>
	/// Retrieve a single attribute.
	/// </summary>
	public string GetAttribute(string appRegionId, string attributeName, string defaultValue = null)
	{
		var item = GetAppRegionMeta(appRegionId);
		if (item == null)
		{
			return defaultValue;
		}
		
		return item.GetAttribute(attributeName) ?? defaultValue;
	}
	
	/// <summary>
	/// Retrieve a multiple attributes, i.e. "Attr1_RegionLower, Attr1_Generic, Attrib1"
	/// </summary>
	public string[] GetAttributes(string appRegionId, string attributeName)
	{
		var item = GetAppRegionMeta(appRegionId);
		if (item == null)
		{
			return null;
		}

		return item.GetAttributes(attributeName);
	}
	
	/// <summary>
	/// Retrieve a boolean attribute.
	/// </summary>
	public bool GetAttributeBool(string appRegionId, string attributeName, bool defaultValue = false)
	{
		var item = GetAppRegionMeta(appRegionId);
		if (item == null)
		{
			return defaultValue;
		}
		
		return item.GetAttribute(attributeName) == "Yes";
	}

	/// <summary>
	/// Returns the PublisherId.
	/// </summary>
	public string GetPublisherId(string appRegionId)
	{
		return GetAttribute(appRegionId, "PublisherId");
	}
	
	/// <summary>
	/// Returns the region name.
	/// </summary>
	public string GetRegionName(string appRegionId)
	{
		return GetAttribute(appRegionId, "NameText");
	}
	
	/// <summary>
	/// Determines whether the provided region exists.
	/// </summary>
	public bool RegionExists(string appRegionId)
	{
		return (GetAppRegionMeta(appRegionId) != null);
	}

	/// <summary>
	/// Determines whether the provided region is currently active.
	/// </summary>
	public bool IsRegionActive(string appRegionId)
	{
		return GetAttributeBool(appRegionId, "IsActive");
	}

	/// <summary>
	/// Returns the default region.
	/// This is either the region that has IsDefaultRegion set to "Yes",
	/// or the first valid AppRegionId if none has been marked as default,
	/// or simply "Unknown" if none exists at all.
	/// </summary>
	public string GetDefaultRegionId()
	{
		// When several items are marked default, the first in table order wins.
		foreach (var item in ddbTable.Items)
		{
			if (item.GetAttribute("IsDefaultRegion") == "Yes")
			{
				return item.GetHashKey();
			}
		}
		
		if (ddbTable.Items.Count > 0)
		{
			// Depends on table item order, so this choice can change when the cache is rebuilt.
			return ddbTable.Items[0].GetHashKey();
		}
		
		return "Unknown";
	}
	
	public string GetDailyLoginNotiTime(string appRegionId)
	{
		var item = GetAppRegionMeta(appRegionId);
		
		if(!string.IsNullOrEmpty(item.GetAttribute("DailyLoginNotiTime")))
		{
			return item.GetAttribute("DailyLoginNotiTime");
		}
		else 
		{
			// Used when the region has no DailyLoginNotiTime or an empty one.
			return "160000";
		}
	}
}
