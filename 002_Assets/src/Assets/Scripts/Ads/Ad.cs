using System;
using UnityEngine;

// The old splash ad view: shows an ad picture that fades in. TryPreDownload caches the ad of a location
// ahead of its screen ("SplashAd" is the Splash location's ad).
public class Ad : MonoBehaviour {
	public UITexture picture;
	public AdFading fading;

	public void SetupAd(Texture2D texture) {
		picture.mainTexture = texture;
	}

	// Whether an ad is being cached; onDone follows when it is cached or given up.
	public static bool TryPreDownload(string adName, Action onDone = null) {
		AdLocation location = EnumParser.Parse(adName.Substring(0, adName.Length - "Ad".Length), AdLocation.None);
		return AdNetwork.CacheAd(location, false, onDone, true) != null;
	}
}
