/*
 * Static utilities shared by the SDK: Android advertising-ID lookups through JNI, and file and
 * directory wrappers that swallow exceptions and fall back to empty or zero results. It also has
 * logging compiled in only for sandbox builds, landing URLs built per store and platform, typed
 * reads from parsed dictionaries, and Unix-time conversion. The class holds no state. Apart from
 * DirectoryCopy recursing and GetLandingURL handing Facebook types to GetFacebookLandingURL, its
 * methods do not call each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Diagnostics;
using System.IO;
using Debug = UnityEngine.Debug;

public static class ZendaToHelper {

    /// <summary>
    /// Each read builds JNI wrappers for the Unity player's current activity and the
    /// AdvertisingIdClient class, asks for the ad info and disposes every wrapper before returning;
    /// AndroidJavaClass makes this work only in an Android player.
    /// </summary>
    public static string AdvertisingID {
        get {
            AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaClass AdvertisingIdClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
            AndroidJavaObject AdInfo = AdvertisingIdClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);

            string advertisingId = AdInfo.Call<string>("getId");
            AdInfo.Dispose();

            AdvertisingIdClient.Dispose();
            currentActivity.Dispose();
            playerClass.Dispose();
            return advertisingId;
        }
    }

    public static bool IsAdTrackingEnabled {
        get {
            AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaClass AdvertisingIdClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
            AndroidJavaObject AdInfo = AdvertisingIdClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);

            bool result = AdInfo.Call<bool>("isLimitAdTrackingEnabled");
            AdInfo.Dispose();

            AdvertisingIdClient.Dispose();
            currentActivity.Dispose();
            playerClass.Dispose();
            // Inverts Android's limit flag, so true here means tracking is allowed.
            return result == false;
        }
    }

    public static void CreateDirectory(string path) {
        try {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
        catch { }
    }

    public static void DeleteDirectory(string path) {
        try {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
        catch { }
    }

    public static string[] GetDirectories(string path, string searchPattern) {
        try {
            if (Directory.Exists(path)) {
                return Directory.GetDirectories(path, searchPattern);
            }

            return new string[0];
        } catch {
            return new string[0];
        }
    }

    public static string[] GetFiles(string path, string searchPattern) {
        try {
            if (Directory.Exists(path)) {
                return Directory.GetFiles(path, searchPattern);
            }

            return new string[0];
        } catch {
            return new string[0];
        }
    }

    /// <summary>
    /// A missing or unreadable file reports 0 bytes, because FileInfo.Length throws and the catch
    /// returns 0.
    /// </summary>
    public static long GetFileSize(string path) {
        try {
            var fileInfo = new FileInfo(path);
            return fileInfo.Length;
        } catch {
            return 0;
        }
    }

    public static void Delete(string filePath) {
        try {
            if (File.Exists(filePath))
                File.Delete(filePath);
        } catch { }
    }

    /// <summary>
    /// Any error ends the copy silently. A missing source throws already at GetDirectories, and an
    /// existing destination file makes CopyTo throw because overwrite is false, which leaves the
    /// files copied so far in place.
    /// </summary>
    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs) {
        try {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists) {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName)) {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files) {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs) {
                foreach (DirectoryInfo subdir in dirs) {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        } catch { }
    }

    public static bool Save(string filePath, byte[] data) {
        FileStream fileStream = null;
        bool hasError = false;
        try {
            // File.Create truncates an existing file, so a write that fails midway leaves a
            // partial file while the method returns false.
            fileStream = File.Create(filePath);
            fileStream.Write(data, 0, data.Length);
        } catch {
            hasError = true;
        } finally {
            if (fileStream != null) {
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
            }
        }
        return !hasError;
    }

    public static T EnumParse<T>(string val, T defaultValue) where T : struct {
        try {
            // Enum.Parse also accepts numeric strings, so "7" yields value 7 even if no member has
            // it; null or unknown names return defaultValue.
            return (T)Enum.Parse(typeof(T), val);
        } catch (Exception) {
            return defaultValue;
        }
    }

    /// <summary>
    /// With the SANDBOX symbol undefined the compiler drops every call, argument evaluation
    /// included; when it is defined, ZendaToConfig.LogEnabled still gates output at run time.
    /// </summary>
    [Conditional("SANDBOX")]
    public static void Log(string message) {
        if (ZendaToConfig.LogEnabled == false) {
            return;
        }

        Debug.Log("[MeldaniaAd] " + message);
    }

    [Conditional("SANDBOX")]
    public static void Assert(bool condition, string message = null) {
        if (ZendaToConfig.LogEnabled == false) {
            return;
        }

        // Only a false condition logs, as a warning rather than an exception, so execution
        // continues.
        if (condition == false) {
            Debug.LogWarning("ASSERT FAIL : " + message);
        }
    }

    public static string CreateFileUrl(string filePath) {
        filePath = Uri.EscapeUriString(filePath);
        filePath = "file://" + filePath;
        return filePath;
    }

    public static string GetLandingURL(ZendaToLandingType landingType, string landingUri, bool useFallback) {
        switch (landingType) {
            case ZendaToLandingType.Browser:
                if (Uri.IsWellFormedUriString(landingUri, UriKind.Absolute) == false) {
                    return null;
                } else {
                    return landingUri;
                }
            case ZendaToLandingType.iOSAppStore:
                if (Application.platform == RuntimePlatform.IPhonePlayer && !useFallback) {
                    return "itms-apps://itunes.apple.com/app/id" + landingUri;
                } else {
                    return "https://itunes.apple.com/th/app/thapster/id" + landingUri;
                }
            case ZendaToLandingType.GooglePlayStore:
                if (Application.platform == RuntimePlatform.Android && !useFallback) {
                    return "market://details?id=" + landingUri;
                } else {
                    return "https://play.google.com/store/apps/details?id=" + landingUri;
                }
        }

        // Any other enum name starting with "facebook", in any letter case, goes to the Facebook
        // builder; every other type yields null.
        if (landingType.ToString().ToLower().StartsWith("facebook")) {
            return GetFacebookLandingURL(landingType, landingUri, useFallback);
        }

        return null;
    }

    /// <summary>
    /// Returns the stored value only when its runtime type is exactly T, or when T is an enum or
    /// bool and the value is a long, as number-parsing JSON readers produce. Type mismatches,
    /// missing keys and null values return defaultValue.
    /// </summary>
    public static T TryGetDictionary<T>(this Dictionary<string, object> dict, string key, T defaultValue = default(T)) {
        T valueToReturn;
        if (dict.ContainsKey(key) && dict[key] != null) {
            if (dict[key].GetType() == typeof(T) || ((typeof(T).IsEnum || typeof(T) == typeof(bool)) && dict[key].GetType() == typeof(long))) {
                // Fix enum cannot explicit from object to enum
                if (typeof(T).IsEnum) {
                    dict[key] = (int)(long)dict[key];
                } else if (typeof(T) == typeof(bool)) {
                    if ((int)(long)dict[key] == 1) {
                        dict[key] = true;
                    } else {
                        dict[key] = false;
                    }
                }
                valueToReturn = (T)dict[key];
            } else {
                valueToReturn = defaultValue;
            }
        } else {
            valueToReturn = defaultValue;
        }
        return valueToReturn;
    }

    private static string GetFacebookLandingURL(ZendaToLandingType landingType, string opengraphId, bool useFallback) {
        if (!useFallback) {
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                return "fb://profile/" + opengraphId;
            } else if (Application.platform == RuntimePlatform.Android) {
                switch (landingType) {
                    case ZendaToLandingType.FacebookFanpage:
                        return "fb://page/" + opengraphId;
                    case ZendaToLandingType.FacebookPhoto:
                        return "fb://photo/" + opengraphId;
                    case ZendaToLandingType.FacebookProfile:
                        return "fb://profile/" + opengraphId;
                    case ZendaToLandingType.FacebookEvent:
                        return "fb://event/" + opengraphId;
                }
            } else {
                return "https://www.facebook.com/" + opengraphId;
            }
        }

        return "https://www.facebook.com/" + opengraphId;
    }

    public static DateTime FromUnixTime(this long unixTime) {
        // Counts seconds from the Unix epoch in UTC, so 86400 gives midnight one day after the
        // epoch.
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime);
    }

    public static long ToUnixTime(this DateTime date) {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // DateTime subtraction ignores Kind, so a local date is treated as if it were UTC;
        // Convert.ToInt64 rounds fractional seconds to the nearest whole, with halves going to
        // even.
        return Convert.ToInt64((date - epoch).TotalSeconds);
    }

}
