/*
 * Reads in-app purchase definitions from a cached table keyed by IAP id and answers per-product
 * questions from attribute flags. Most attribute names get a platform suffix from
 * GetPlatformSuffix, which is "_Android" only on an Android device when the item's
 * OverrideForAndroid is "Yes", so an item can carry separate Android values. GetLocalizedAttribute
 * puts a language code before that suffix, then falls back to EN and then to the plain name.
 * CreateIdList gathers the ids whose Active or SubscriptionActive flag is "Yes".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IAPTable : TableBase
{
	public static IAPTable Instance { get; private set; }

	#region Private Methods
	
	static IAPTable()
	{
		Instance = new IAPTable();
		
		Instance.Setup(ServerScripts.Core_GenericScan,
				       EncodeHelper.Md5Hash("iap.cache"),
				       "IAP",
				       "IAPId",
				       null);
	}
	
	public IAPTable()
	{
	}
	
	/*
	 * General GetIAP Item API
	 * 
	 */
	
	public DdbItem GetIAP(string iapid)
	{
		return ddbTable.GetItem(iapid, null);
	}

	public List<string> CreateIdList()
	{
		List<string> iapIds = new List<string>();

		// Each id is read from the item's "IAPId" attribute and then looked up again by that id.
		// The result is sorted with the default string comparer, not kept in table order.
		foreach(DdbItem iapItem in Instance.ddbTable.Items)
		{
			string iapId = iapItem.GetAttribute("IAPId");

			if(this.GetActive(iapId) || this.GetSubscriptionActive(iapId))
			{
				iapIds.Add(iapId);
			}
		}

		iapIds.Sort();

		return iapIds;
	}
	
	/*
	 * General get attribute.
	 * 
	 */
	public string GetAttribute(string iapid, string attribute)
	{
		DdbItem item = GetIAP(iapid);
		if (item == null)
		{
			return null;
		}
		
		return item.GetAttribute(attribute);
	}
	
	/// <summary>
	/// Example on Android with the override set, for a language code FR: "Name" tries
	/// "Name_FR_Android", then "Name_EN_Android", then "Name_Android".
	/// </summary>
	public string GetLocalizedAttribute(string iapid, string attribute)
	{
		// fetch localized attribute, i.e. rendered_text_EN_IOS...
		string localizedAttr = GetAttribute(iapid, attribute + "_" + LocaleSetting.ActiveLanguage + GetPlatformSuffix(iapid));
		if (!string.IsNullOrEmpty(localizedAttr))
		{
			return localizedAttr;
		}
		
		// if no localized attribute, fall back to EN...
		localizedAttr = GetAttribute(iapid, attribute + "_EN" + GetPlatformSuffix(iapid));
		if (!string.IsNullOrEmpty(localizedAttr))
		{
			return localizedAttr;
		}
		
		// otherwise return non-localized attribute
		return GetAttribute(iapid, attribute + GetPlatformSuffix(iapid));
	}
	#endregion

	#region Primary Method'
	public string GetName(string iapid)
	{
		return GetLocalizedAttribute (iapid, "Name");
	}
	
	/// <summary>
	/// Same test as IsThapPoint: both report the Active flag.
	/// </summary>
	public bool IsConsumable(string iapid)
	{
		return GetActive(iapid);
	}
	
	public bool IsNonRenewingSubscription(string iapid)
	{
		// Same test as IsVIP: both report the SubscriptionActive flag.
		return GetSubscriptionActive(iapid);
	}
	
	public bool IsThapPoint(string iapid)
	{
		return GetActive(iapid);
	}
	
	public bool IsVIP(string iapid)
	{
		return GetSubscriptionActive(iapid);
	}
	
	public string GetVIPTime(string iapid)
	{
		return GetAttribute(iapid, "VIPTime" + GetPlatformSuffix(iapid));
	}
	
	public bool GetActive(string iapid)
	{
		// Only an exact "Yes" counts, and an unknown id gives null and so false.
		return GetAttribute(iapid, "Active" + GetPlatformSuffix(iapid)) == "Yes";
	}
	
	public bool GetSubscriptionActive(string iapid)
	{
		return GetAttribute(iapid, "SubscriptionActive" + GetPlatformSuffix(iapid)) == "Yes";
	}
	
	public string GetThappointTotal(string iapid)
	{
		return GetAttribute(iapid, "ThappointTotal" + GetPlatformSuffix(iapid));
	}
	
	public string GetThappointBase(string iapid)
	{
		return GetAttribute(iapid, "ThappointBase" + GetPlatformSuffix(iapid));
	}
	
	public string GetThappointExtra(string iapid)
	{
		return GetAttribute(iapid, "ThappointExtra" + GetPlatformSuffix(iapid));
	}

	public string GetPromoText(string iapid)
	{
		return GetAttribute(iapid, "PromoText" + GetPlatformSuffix(iapid));
	}

	public string GetPromoPercentBonusText(string iapid)
	{
		return GetLocalizedAttribute(iapid, "PromoPercentBonusText");
	}
	
	public bool IsHot(string iapid)
	{
		return GetAttribute(iapid, "IsHot" + GetPlatformSuffix(iapid)) == "Yes";
	}
	
	public bool IsBestPrice(string iapid)
	{
		return GetAttribute(iapid, "IsBestPrice" + GetPlatformSuffix(iapid)) == "Yes";
	}
	
	public bool IsAndroidOverride(string iapid)
	{
		// Read without a platform suffix because GetPlatformSuffix calls this method; adding the
		// suffix here would recurse without end.
		return GetAttribute(iapid, "OverrideForAndroid") == "Yes";
	}
	#endregion
	
	#region Helpers
	
	public string GetPlatformSuffix(string iapid)
	{
		// Application.platform reflects the running device, so in the editor or on other platforms
		// the suffix is always empty.
		if (Application.platform == RuntimePlatform.Android)
		{
			return IsAndroidOverride(iapid) ? "_Android" : string.Empty;
		}
		
		return string.Empty;
	}
	
	#endregion
}
