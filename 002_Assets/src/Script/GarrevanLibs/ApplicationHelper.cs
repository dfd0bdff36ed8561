/*
 * Gathers static queries about the device, platform and network. The device class is measured once
 * in the static constructor and cached, and every other property is computed on each read.
 */
using UnityEngine;
using LitJson;

public static class ApplicationHelper {
    static ApplicationHelper () {
        DeviceType = GetDeviceType();
    }

    private static DeviceType GetDeviceType() {
        // A dpi of 0 means the screen size in inches is unknown, and it would also cause a
        // division by zero below.
        if (Screen.dpi == 0f)
            return DeviceType.UnknownDevice;
        
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        // The diagonal in inches decides the class. For example, 1920x1080 at 400 dpi is 4.8 by
        // 2.7 inches, about 5.5 diagonal, so Phone. A 2048x1536 screen at 264 dpi is about 9.7, so
        // Tablet.
        float extend = Mathf.Sqrt((screenWidth * screenWidth) + (screenHeight * screenHeight));

        if (extend >= 6f)
            return DeviceType.Tablet;
        else
            return DeviceType.Phone;
    }

	public static bool ScreenAutoRotation {
        set {
            Screen.autorotateToLandscapeLeft = value;
            Screen.autorotateToLandscapeRight = value;
            // Portrait rotation is turned off whatever value is set, so only the two landscape
            // directions follow the value.
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
        }
	}

    public static bool IsOnRealMobile {
        get {
            return (Application.platform == RuntimePlatform.Android ||
                    Application.platform == RuntimePlatform.IPhonePlayer ||
                    Application.platform == RuntimePlatform.WP8Player ||
                    Application.platform == RuntimePlatform.BlackBerryPlayer);
		}
	}

    public static bool IsLowSpec {
        get {
            // A device whose largest texture side is 2048 or less counts as low spec.
            return (SystemInfo.maxTextureSize <= 2048);
        }
    }

    public static DeviceType DeviceType { get; private set; }

    public static string DeviceUniqueID { get { return SystemInfo.deviceUniqueIdentifier; } }
    public static string SubApplicationUniqueID {
        get {
            string result = DeviceUniqueID;
            string accPoolId = AppRegionMeta.Active.accountPoolId;
            // When an account pool is set, the id becomes pool id, a colon, then the device id, so
            // the same device gets a separate id for each pool.
            if (!string.IsNullOrEmpty(accPoolId)) {
                result = accPoolId + ":" + result;
            }
            
            return result;
        }
    }
    public static string VendorID_iOS { 
        get { 
                // Returns null on every platform.
                return null;
        } 
    }
	public static bool ShouldUseVideoStreaming {
		get {
			bool result = false;
			result = (Application.platform == RuntimePlatform.Android ||
			          Application.platform == RuntimePlatform.IPhonePlayer);
			return result;
		}
	}
	
	public static bool IsOffline {
		get {
			// Only NotReachable counts as offline; any reachability, mobile data included, counts
			// as online.
			return (Application.internetReachability == NetworkReachability.NotReachable);
		}
	}

	public static bool IsOnWifi {
		get {
			// Only local-area reachability counts as Wi-Fi, so mobile data returns false.
			return (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork);
		}
	}
	
	public static bool ShouldContactServer {
		get {
			// Returns true in every case.
			return true;
		}
	}
}
