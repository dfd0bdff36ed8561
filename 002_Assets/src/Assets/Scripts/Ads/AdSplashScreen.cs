/*
 * Requests a Splash ad with retries off and a four-second timeout; when the session ends it fades
 * to the home scene, and gohome stops a second load.
 */
using UnityEngine;


using SceneManager = UnityEngine.SceneManagement.SceneManager;

public class AdSplashScreen : MonoBehaviour {
	
	bool gohome;
	
	void Start() {
		// try showing an ad
		AdNetworkSession es = AdNetwork.ShowAd(AdLocation.Splash, false, 
			delegate() { // timeout
				GoHomeScreen();
			}, 
			0.0f, false);
		if (es != null) {
			es.RetryDisabled = true;
			es.SetTimeout(4.0f);
		}
	}

	void GoHomeScreen() {
		if (gohome)
			return;
		gohome = true;
		
		ScreenFader.FadeIn(3f, delegate {
			SceneManager.LoadScene(typeof(HomeScreen).Name);
		});
	}
}
