/*
 * Plays the Ending ad as the scene starts, then fades once to the level summary scene when that ad
 * session reports its end.
 */
using UnityEngine;


using SceneManager = UnityEngine.SceneManagement.SceneManager;

public class AdEndGameScreen : MonoBehaviour {

	public AdWaitLogo adWaitLogo;

	bool isShow;
	bool go;

	void Start() {
		AdNetworkSession es = AdNetwork.ShowAd(AdLocation.Ending, false, delegate() {
			if (isShow) {
				adWaitLogo.ShowThanks();
				ThemeSong.Unmute();
				Invoke("GoLevelSummaryScreen", 1.0f);
			} else {
				GoLevelSummaryScreen();
			}
		}, 1f, false);
		// A session still running means the ad is on screen, so the end callback shows thanks for
		// a second before leaving.
		if (es != null && !es.IsEnded) {
			isShow = true;
			ThemeSong.Mute();
			adWaitLogo.ShowMessage();
		}
	}

	void GoLevelSummaryScreen() {
		if (go)
			return;
		go = true;

		ScreenFader.FadeIn(3f, delegate {
			SceneManager.LoadScene(typeof(LevelSummaryScreen).Name);
		});
	}
}
