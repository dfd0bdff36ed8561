using UnityEngine;

public static class ZendaToTargetingHelper {

	public static string AdvertisingID {
		get {
		#if UNITY_ANDROID
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
		AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo",currentActivity);

		string advertisingId = adInfo.Call<string>("getId");
		adInfo.Dispose();
		client.Dispose();
		currentActivity.Dispose();
		up.Dispose();

		return advertisingId;

		#else
		return "";
		#endif
		}
	}

	/// <summary>
	/// Whether user enabled Ad Tracking or not. 
	/// Careful about inverted values. IsLimitAdTrackingEnabled=true means user DISABLED ad tracking.
	/// Here we invert the return value to mean that "IsAdTrackingEnabled".
	/// </summary>
	public static bool IsAdTrackingEnabled
	{
		get
		{
			#if UNITY_ANDROID
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
			
			AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
			AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
			
		bool isLimitAdTrackingEnabled = adInfo.Call<bool>("isLimitAdTrackingEnabled");
			adInfo.Dispose();
			client.Dispose();
			currentActivity.Dispose();
			up.Dispose();
			
			return !isLimitAdTrackingEnabled;
			#else
			return true;
			#endif
		}
	}
}
