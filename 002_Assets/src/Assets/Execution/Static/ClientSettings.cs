/*
 * Holds client constants, hard-coded feature switches, and helpers for store links, display names
 * and file URLs. The cache folder paths stay null until Initialize builds them for the active
 * server, so Initialize must run before they are read. Several switches return fixed values, which
 * settles the checks that depend on them. Shopping is on, so the serial flags come from the active
 * region's attributes. Beta unlock is not required, so every account may play beta.
 */
using UnityEngine;

public static class ClientSettings
{

    public const string audioFormat = "mp3";
    public const AudioType audioType = AudioType.MPEG;
    public const string GraphicsResolution = "hd";

    public const string TotalScoreLeaderboardName = "scoreboard";
    public const int ThapsterModeLockLevel = 1;
    public const int AdsLockLevel = 3;
    public const float AutoPlayTimePad = 0.002f;
    public const float AutoConnectThreshold = 1;
    public const float AutoConnectSplit = 0.25f;
    public const float RestartOnResumeTime_Minute = 10;

    public const string SupportEmail = "support@rhythmapp.example";
    public const string AppDownloadWebURL = "www.rhythmapp.example/download";

    public const bool EasyFlick = false;

    public static string CacheAssetsLocation;
    public static string CacheAdAssetsLocation;
    public static string CacheStreamAssetsLocation;
    public static string CacheTablesLocation;
  
    public static bool AutoPlay = false;

    public static string AppDownloadPlatformURL
    {
        get
        {
            // Both store properties build the same page address from the configured bundle id.
            return "https://play.google.com/store/apps/details?id="+ThapsterConfig.Instance.bundleId;
        }
    }

    public static string AppReviewPlatformURL
    {
        get
        {
            return "https://play.google.com/store/apps/details?id="+ThapsterConfig.Instance.bundleId;
        }

    }

    public static string CreateFacebookURLScheme(string opengraphId)
    {
        return "fb://page/" + opengraphId;
    }

    public static string CreateFacebookURL(string opengraphId)
    {
        return "https://www.facebook.com/" + opengraphId;
    }
    
    public static bool IsShoppingEnabled
    {
        get
        {
            return true;
        }
    }

    public static bool IsShoppingPromotion
    {
        get
        {
            return false;
        }
    }

    public static string ShoppingPromotionMessage
    {
        get
        {
            return string.Empty;
        }
    }

    public static bool IsSerialEnabled
    {
        get
        {
            if (!IsShoppingEnabled)
                return false;
            // A missing attribute counts as disabled.
            return AppRegionMeta.Active.GetAttributeBool("SerialEnabled_Android", false);
        }
    }

    public static string SupportMessage
    {
        get
        {
            // Empty until the locale strings are loaded.
            if (Locale.Strings == null)
                return string.Empty;
            return Locale.Strings.supportMessage;
        }
    }

    public static bool IsSerialHowToEnabled
    {
        get
        {
            if (!IsShoppingEnabled)
                return false;
            return AppRegionMeta.Active.GetAttributeBool("SerialHowToEnabled_Android", false);
        }
    }

    public static bool IsRequireBetaUnlock
    {
        get
        {
            return false;
   
        }
    }

    public static bool IsAccountCanPlayBeta
    {
        get
        {
            if(IsRequireBetaUnlock)
            {
                return AccountPortal.CurrentAccountBetaUnlocked;
            }
            return true;
        }
    }

    public static bool LowIOS
    {
        get
        {
            return false;
        }
    }

    public static string GetCurrentAccountDisplayName()
    {
        // Truncates long names by default.
        return GetCurrentAccountDisplayName(true);
    }

    public static string GetCurrentAccountDisplayName(bool limit)
    {
        // Falls back to a guest name when there is no account id, no linked social id, or an empty
        // display name.
        if(!AccountPortal.HasCurrentAccountID || !AccountPortal.HasFacebookID || string.IsNullOrEmpty (AccountPortal.CurrentAccountDisplayName))
        {
            return GetTempDisplayName(AccountPortal.CurrentAccountID);
        }
        if (limit)
        {
            return LimitNameString(AccountPortal.CurrentAccountDisplayName);
        }
        return AccountPortal.CurrentAccountDisplayName;
    }

    public static string GetTempDisplayName(string accountId)
    {
        // The guest name comes from the absolute hash of the account id, so the same id gives the
        // same name within a run.
        return "Guest_" + Mathf.Abs (accountId.GetHashCode()).ToString ();
    }

    public static string LimitNameString(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return (name);
        }
        // Names longer than 20 characters are cut to 20 plus an ellipsis, so a 25-character name
        // becomes 23 characters.
        if (name.Length > 20)
        {
            name = name.Substring(0, 20) + "...";
        }
        return name;
    }

    public static string CreateFileUrl(string filePath)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            filePath = "file:/" + filePath;
        }
        else
        {
            filePath = "file://" + filePath;
        }
        return filePath;
    }

    public static void Initialize()
    {
        // Both paths sit under GameCache/<server id>, which keeps each server's cache separate.
        CacheAssetsLocation = MeldaniaCache.GetFullCachePath("GameCache/" + ThapsterServers.Active.id + "/Assets");
        CacheTablesLocation = MeldaniaCache.GetFullCachePath("GameCache/" + ThapsterServers.Active.id + "/Tables");
    }

}
