/*
 * Loads one app region's settings row from AppRegionMetaTable and exposes it as typed properties
 * and as lookups whose attribute keys are built from parts. The constructor copies the fixed
 * attributes and builds a locale-to-fanpage-id map. The ad, sponsor and song-filter lookups
 * compose keys from network, platform, location or locale names and read the same row. The static
 * members store the detected and selected region ids in PlayerPrefSettings, and the selected id
 * falls back to the detected one. Changing either id through its setter can replace Active, which
 * resets the account portal and account tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppRegionMeta
{
	//=========================
	//	instance
	//=========================
	#region instance
    private DdbItem ddbItem;
    /// <summary>
    /// Filled only when the row exists; stays null otherwise, which GetFanpageOpenGraphId checks
    /// for.
    /// </summary>
    private Dictionary<string, string> localeToFanpageOpenGraphIdMap;

    public AppRegionMeta(string appRegionId)
    {
        this.appRegionId = appRegionId;
        // If no row exists for this id, the constructor stops here, so every property keeps its
        // default (null strings and arrays).
        this.ddbItem = AppRegionMetaTable.Instance.GetAppRegionMeta(appRegionId);
        if (ddbItem == null) return;

        //read all params
        int tempTimeZone; int.TryParse(ddbItem.GetAttribute("TimeZone"), out tempTimeZone); this.timeZone = tempTimeZone;
        this.name = ddbItem.GetAttribute("Name");
        this.accountPoolId = ddbItem.GetAttribute("AccountPoolId");
        this.leaderboardPoolId = ddbItem.GetAttribute("LeaderboardPoolId");
        this.songPoolId = ddbItem.GetAttribute("SongPoolId");
        this.skinPatchSpaceName = ddbItem.GetAttribute("SkinPatchSpaceName");
        this.localePatchSpaceName = ddbItem.GetAttribute("LocalePatchSpaceName");
        this.modelPatchSpaceName = ddbItem.GetAttribute("ModelPatchSpaceName");
        this.flagPatchSpaceName = ddbItem.GetAttribute("FlagPatchSpaceName");
        this.supportedLocales = ddbItem.GetAttributes("SupportedLocales");
        this.defaultLocale = ddbItem.GetAttribute("DefaultLocale");
        this.fanpageOpenGraphIds = ddbItem.GetAttributes("FanpageOpenGraphIds");

        //create mappings
        this.localeToFanpageOpenGraphIdMap = new Dictionary<string, string>();
        // Pairs each supported locale with the fanpage id at the same index. Once the ids run out,
        // the last id is reused. Example: locales [en, th, vi] and ids [A, B] give en→A, th→B,
        // vi→B. A locale listed twice keeps its first mapping.
        if (this.fanpageOpenGraphIds.Length > 0)
        {
            for (int i = 0; i < supportedLocales.Length; i++)
            {
                string locale = supportedLocales[i];
                if (this.localeToFanpageOpenGraphIdMap.ContainsKey(locale)) continue;
                this.localeToFanpageOpenGraphIdMap.Add(locale, this.fanpageOpenGraphIds[Mathf.Min(i, this.fanpageOpenGraphIds.Length - 1)]);
            }
        }
    }

    //properties
    public string appRegionId { get; private set; }

    public DerpInt timeZone { get; private set; }

    public string name { get; private set; }

    //account
    public string accountPoolId { get; private set; }

    //leaderboard
    public string leaderboardPoolId { get; private set; }

    //song
    public string songPoolId { get; private set; }

    //skin
    public string skinPatchSpaceName { get; private set; }

    //locale
    public string localePatchSpaceName { get; private set; }

    //model
    public string modelPatchSpaceName { get; private set; }

    //flag
    public string flagPatchSpaceName { get; private set; }

    //supported locales
    public string[] supportedLocales { get; private set; }

    //default locale
    public string defaultLocale { get; private set; }

    //fanpage open graph ids list
    public string[] fanpageOpenGraphIds { get; private set; }

	//functions
    public string GetAttribute(string attributeName, string defaultValue = null)
    {
        return AppRegionMetaTable.Instance.GetAttribute(this.appRegionId, attributeName, defaultValue);
    }

    public string[] GetAttributes(string attributeName)
    {
        return AppRegionMetaTable.Instance.GetAttributes(this.appRegionId, attributeName);
    }

    public string GetAttributePlatformedLocalized(string attributeName, string defaultValue = null)
    {
        // The key is the attribute name, the platform string and the active language joined by
        // underscores. For "Title" with active language "en" the key is "Title_Android_en".
        return AppRegionMetaTable.Instance.GetAttribute(this.appRegionId, attributeName + "_" + PlatformString + "_" + LocaleSetting.ActiveLanguage, defaultValue);
    }

    public string GetAttributeLocalized(string attributeName, string defaultValue = null)
    {
        // Same as the platformed form without the platform part, so "Title" becomes "Title_en".
        return AppRegionMetaTable.Instance.GetAttribute(this.appRegionId, attributeName + "_" + LocaleSetting.ActiveLanguage, defaultValue);
    }

    public bool GetAttributeBool(string attributeName, bool defaultValue = false)
    {
        return AppRegionMetaTable.Instance.GetAttributeBool(this.appRegionId, attributeName, defaultValue);
    }

    #region Facebook

    public string GetFanpageOpenGraphId(string languageCode)
    {
        // Returns null when the row was missing (no map was built) or when the language has no
        // mapped id.
        return this.localeToFanpageOpenGraphIdMap != null && this.localeToFanpageOpenGraphIdMap.ContainsKey(languageCode) ? this.localeToFanpageOpenGraphIdMap[languageCode] : null;
    }

    #endregion

    #region AdNetwork

    public string GetAdApplicationId(AdNetworkType network)
    {
        // An enum value concatenated into a string gives its name, so keys look like
        // "<Network>_Android_ApplicationId". Every ad getter below returns null when the row is
        // missing.
        string propertyName = network + "_" + PlatformString + "_ApplicationId";
        return ddbItem == null ? null : ddbItem.GetAttribute(propertyName);
    }

    public string GetAdSecurityKey(AdNetworkType network)
    {
        string propertyName = network + "_" + PlatformString + "_SecurityKey";
        return ddbItem == null ? null : ddbItem.GetAttribute(propertyName);
    }

    public string GetAdId(AdNetworkType network, AdLocation location)
    {
        string propertyName = network + "_" + PlatformString + "_" + location + "_Id";
        return ddbItem == null ? null : ddbItem.GetAttribute(propertyName);
    }

    public string GetZendaToSplashPlacementId()
    {
        string propertyName = AdNetworkType.ZendaTo + "_" + PlatformString + "_Splash_Id";
        return ddbItem == null ? null : ddbItem.GetAttribute(propertyName);
    }

    /// <summary>
    /// Reads "&lt;Network&gt;_Android_&lt;Location&gt;_Weight". A missing row, a missing attribute
    /// or text that does not parse all yield 0.
    /// </summary>
    public int GetAdWeight(AdNetworkType network, AdLocation location)
    {
        string propertyName = network + "_" + PlatformString + "_" + location + "_Weight";
        string weight = ddbItem == null ? null : ddbItem.GetAttribute(propertyName);
        int output;
        int.TryParse(weight, out output);
        return output;
    }

    public bool GetAdIgnoreLevel(AdNetworkType network, AdLocation location)
    {
        string propertyName = network + "_" + PlatformString + "_" + location + "_IgnoreLevel";
        // True only when the attribute text is exactly "Yes" (case-sensitive). Any other value or
        // a missing row gives false.
        return ddbItem != null && ddbItem.GetAttribute(propertyName) == "Yes";
    }

    public bool GetAdIgnoreVIP(AdNetworkType network, AdLocation location)
    {
        string propertyName = network + "_" + PlatformString + "_" + location + "_IgnoreVIP";
        return ddbItem != null && ddbItem.GetAttribute(propertyName) == "Yes";
    }

    public bool IsAdAllowMultiple(AdNetworkType network)
    {
        // This key has no platform part: "<Network>_AllowMultipleAds".
        return ddbItem != null && ddbItem.GetAttribute(network + "_AllowMultipleAds") == "Yes";
    }

    public string GetZendaToPreTileInPlacementId()
    {
        string propertyName = AdNetworkType.ZendaTo + "_" + PlatformString + "_TileIn_Id";
        return ddbItem == null ? null : ddbItem.GetAttribute(propertyName);
    }

    public string GetZendaToPostTileInPlacementId()
    {
        string propertyName = AdNetworkType.ZendaTo + "_" + PlatformString + "_TileInAfter_Id";
        return ddbItem == null ? null : ddbItem.GetAttribute(propertyName);
    }

    #endregion

    #region ZendaTo

    /// <summary>
    /// Fixed platform name inserted into every platformed attribute key.
    /// </summary>
    private string PlatformString
    {
        get
        {
                        return "Android";
        }
    }

    /// <summary>
    /// Rebuilds the list from the row on every call. Each name in "Sponsors" supplies
    /// "&lt;name&gt;_ThemeId" and "&lt;name&gt;_SongIds". Returns an empty list when the row is
    /// missing.
    /// </summary>
    public List<Sponsor> GetSponsorsList()
    {
        List<Sponsor> result = new List<Sponsor>();
        if (ddbItem == null) return result;
        string[] sponsorNames = ddbItem.GetAttributes("Sponsors");
        foreach (string sponsorName in sponsorNames)
        {
            Sponsor sponsor = new Sponsor();
            sponsor.SponsorName = sponsorName;
            sponsor.ThemeId = ddbItem.GetAttribute(sponsorName + "_ThemeId");
            sponsor.SongIds = ddbItem.GetAttributes(sponsorName + "_SongIds");
            result.Add(sponsor);
        }
        return result;
    }

    /// <summary>
    /// Returns the first sponsor whose SongIds contains the level id. When none matches, it returns
    /// a default Sponsor whose fields are all null.
    /// </summary>
    public Sponsor GetSponsor(string LevelId)
    {
        List<Sponsor> list = GetSponsorsList();
        foreach (Sponsor x in list)
        {
            foreach (string y in x.SongIds)
            {
                if (LevelId == y)
                {
                    return x;
                }
            }
        }

        return new Sponsor();
    }

    /// <summary>
    /// Same search as GetSponsor, but returns only the name, or null when no sponsor lists the
    /// level.
    /// </summary>
    public string GetSponsorName(string LevelId)
    {
        List<Sponsor> list = GetSponsorsList();
        foreach (Sponsor x in list)
        {
            foreach (string y in x.SongIds)
            {
                if (LevelId == y)
                {
                    return x.SponsorName;
                }
            }
        }

        return null;
    }

    public struct Sponsor
    {
        public string SponsorName;
        public string ThemeId;
        public string[] SongIds;
    }

    #endregion

    /// <summary>
    /// Collects weighted networks for one location. A network is skipped in these cases: its name
    /// does not parse to an AdNetworkType; GameVarsTable rejects it; the current level is in its
    /// ignore list; or its weight is 0 or less. Example: "AdNetworks" lists two networks that both
    /// list the Splash location. Weights 3 and 0 give one candidate, with weight 3.
    /// </summary>
    public List<AdNetworkTable.AdWeight> GetAdCandidates(AdLocation location)
    {
        List<AdNetworkTable.AdWeight> candidates = new List<AdNetworkTable.AdWeight>();
        if (ddbItem == null) return candidates;
        string[] adNetworkNames = ddbItem.GetAttributes("AdNetworks");
        foreach (string adNetworkName in adNetworkNames)
        {
            AdNetworkType network = EnumParser.Parse(adNetworkName, AdNetworkType.None);
            if (network == AdNetworkType.None) continue;
            if (!GameVarsTable.Instance.IsValidAdnetwork(network)) continue;
            //skip ignored network
            if (!string.IsNullOrEmpty(TheGame.LevelId) && this.IsLevelIgnored(SelectedAppRegionId, TheGame.LevelId, network)) continue;
            string[] locationNames = ddbItem.GetAttributes(network + "_Locations");
            foreach (string locationName in locationNames)
            {
                AdLocation currLoc = EnumParser.Parse(locationName, AdLocation.None);
                if (currLoc == AdLocation.None) continue;
                if (currLoc == location)
                {
                    int weight = GetAdWeight(network, location);
                    if (weight > 0)
                    {
                        AdNetworkTable.AdWeight candidate = new AdNetworkTable.AdWeight();
                        candidate.network = network;
                        candidate.weight = weight;
                        candidates.Add(candidate);
                    }
                }
            }
        }
        return candidates;
    }

    public bool IsLevelIgnored(string appRegionId, string levelId, AdNetworkType network)
    {
        // Looks up the row for the region id it is given, not this instance's row.
        DdbItem ddbItem = AppRegionMetaTable.Instance.GetAppRegionMeta(appRegionId);
        if (ddbItem == null) return false;
        // Reads "<Network>_IgnoreSongIds". A match needs exact string equality.
        string[] songIds = ddbItem.GetAttributes(network + "_IgnoreSongIds");
        if (songIds != null)
        {
            foreach (string currLevelId in songIds)
            {
                if (currLevelId == levelId)
                {
                    return true;
                }
            }
        }
        return false;
    }

    //functions
    public List<SongFilterTabMeta> GetSongFilterTabs()
    {
        List<SongFilterTabMeta> filterTabs = new List<SongFilterTabMeta>();
        if (ddbItem == null) return filterTabs;

        // Unlike the ad lookups, these reads go through AppRegionMetaTable by this region id. The
        // name and description are therefore taken from the active-language keys, e.g.
        // "<filter>_Name_en".
        string[] filterNames = ddbItem.GetAttributes("SongFilters");
        foreach (string filterName in filterNames)
        {
            SongFilterTabMeta tab = new SongFilterTabMeta();

            //parse raw params
            tab.filterName = filterName;
            tab.filterTags = GetAttributes(filterName + "_Tags");
            tab.name = GetAttributeLocalized(filterName + "_Name", null);
            tab.description = GetAttributeLocalized(filterName + "_Description", null);
            tab.filterColumnEnabled = GetAttributeBool(filterName + "_FilterColumn_Enabled", false);
            tab.discoverRowEnabled = GetAttributeBool(filterName + "_DiscoverRow_Enabled", false);

            filterTabs.Add(tab);
        }

        return filterTabs;
    }
    #endregion

	//=========================
	//	static
	//=========================
	#region static

    private static AppRegionMeta _active;
    /// <summary>
    /// Built lazily from SelectedAppRegionId on first read.
    /// </summary>
    public static AppRegionMeta Active
    {
        get
        {
            if (_active == null) _active = new AppRegionMeta(AppRegionMeta.SelectedAppRegionId);
            return _active;
        }
        // After swapping the instance, the account portal is reset and account tables are unloaded
        // and deleted, so data from the previous region is not reused.
        set
        {
            _active = value;
			AccountPortal.Reset();
			TableBase.UnloadAccountTables(); TableBase.DeleteAccountTables();
        }
    }

    private const string DetectedAppRegionIdKey = "DetectedAppRegionId";
    private static string _detectedAppRegionId;
    /// <summary>
    /// Reads and writes go straight to PlayerPrefSettings.
    /// </summary>
    public static string DetectedAppRegionId
    {
        get { return PlayerPrefSettings.GetString(DetectedAppRegionIdKey); }
        set
        {
            // If the user never saved a selection, the effective region follows detection. A
            // changed detected id therefore replaces Active at once. This happens before the new
            // id is persisted; the new instance is built from the new id directly.
            string oldDetected = DetectedAppRegionId;
            string newDetected = value;
            if (!HasSavedSelectedAppRegionId  && oldDetected != newDetected) Active = new AppRegionMeta(newDetected);
            PlayerPrefSettings.SetString(DetectedAppRegionIdKey, newDetected);
        }
    }

    private const string DetectedUserRegionIdKey = "DetectedUserRegionId";
    private static string _detectedUserRegionId;
    public static string DetectedUserRegionId
    {
        get { return PlayerPrefSettings.GetString(DetectedUserRegionIdKey); }
        set { PlayerPrefSettings.SetString(DetectedUserRegionIdKey, value); }
    }

    private const string SelectedAppRegionIdKey = "SelectedAppRegionId";
    public static string SelectedAppRegionId
    {
        // With no saved selection, this falls back to the detected id.
        get { return PlayerPrefSettings.GetString(SelectedAppRegionIdKey, AppRegionMeta.DetectedAppRegionId); }

        //every time the region is chenged, the language needs to be changed
        set
        {
	        // Replaces Active and persists the id first. Then it clears the stored active language
	        // so that LocaleSetting.Init picks the language for the new region.
	        AppRegionMeta.SelectedAppRegionIdWithoutInitLocale = value;
			LocaleSetting.DeleteActiveLanguage();
	        LocaleSetting.Init(value);
        }
    }

    //this should only be used by RestartLocaleButton to indicate the app region and needs to manually create the appregion with its expected language AND NOT call LocaleSetting.Init
    public static string SelectedAppRegionIdWithoutInitLocale
    {
        get { return PlayerPrefSettings.GetString(SelectedAppRegionIdKey, AppRegionMeta.DetectedAppRegionId); }
        set
        {
            // Replaces Active (resetting account data), then saves the id, but leaves the locale
            // untouched.
            AppRegionMeta.Active = new AppRegionMeta(value);
            PlayerPrefSettings.SetString(SelectedAppRegionIdKey, value);
        }
    }


    public static bool HasSavedSelectedAppRegionId
    {
        get
        {
            return PlayerPrefSettings.HasKey(SelectedAppRegionIdKey);
        }
    }

    /// <summary>
    /// Records the change event and resets the locale strings, then removes the saved selection and
    /// restarts. After the restart, SelectedAppRegionId falls back to the detected id.
    /// </summary>
    public static void DeleteSavedSelectedAppRegionId()
    {
        MeldaniaAnalyticsTagManager.TrackEventChangeRegionConfirm();

        LocaleSetting.SetLocaleStrings(GlobalManager.instance.supportedLocalString_prefabs);

        PlayerPrefSettings.DeleteKey(SelectedAppRegionIdKey);
        AppLaunch.Restart();
    }

    public static void DeleteSavedSelectedAppRegionIdWithoutRestart()
    {
        PlayerPrefSettings.DeleteKey(SelectedAppRegionIdKey);
    }
    #endregion
}
