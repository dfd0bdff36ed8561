using UnityEngine;


using SceneManager = UnityEngine.SceneManagement.SceneManager;

/// <summary>
/// Post-game screen: offers an optional rewarded ad, and otherwise falls back to an interstitial
/// before the song select scene loads.
/// </summary>
public class AdAfterEndGameScreen : MonoBehaviour {
	public AdWaitLogo adWaitLogo;
	public IncentAdComponent incentAd;
	public GameObject ignoreIncentAd;
	public UILabel quitLabel;
	public GameObject vipNoAdObject;

	bool isShow;
	bool incentAdOpitonShown;
	bool nextCalled;
	bool go;

	void Start() {
		quitLabel.text = Locale.Strings.AdAfterEndGameScreen_quit;
		adWaitLogo.ShowLogoOnly();
		ignoreIncentAd.SetActive(false);
		HideVIPNoAd();

		// try loading an incent ad
		incentAd.StartCaching(AdLocation.EndGame, delegate(bool isCached) {
			// nextCalled stays set once NextCall runs, so a caching result that arrives afterwards
			// is dropped.
			if (nextCalled) // this means we already go to the next screen or vip screen
				return;
			// enable a button to watch
			if (isCached) incentAdOpitonShown = true; // true when first prep loading
			// The rewarded option is dropped only when nothing was ever cached. Once it has been
			// offered, later caching failures still keep the quit button visible.
			if(!isCached && !incentAdOpitonShown) { // not cached in both cases (fail on first load and no more cached)
				incentAd.StopCaching();
				ShowEndedAd();
				return;

			} else {
				ignoreIncentAd.SetActive(true);
			}
			// and have "quit anyway" enable all the time
		});
	}

	void NextCall() {
		if (incentAd.IsAdShowing)
			return;

		// Set before Destroy so that any cache callback still pending returns early.
		nextCalled = true;
		// prevent late result
		Destroy(incentAd);
		ignoreIncentAd.SetActive(false);

		// no matter it is vip or not
		// go to the next screen
		// if watched
		if (incentAd.IncentSuccessCount > 0) {
			MeldaniaAnalyticsTagManager.TrackEventAdAfterEndGameQuit(incentAd.IncentSuccessCount);
			MeldaniaAnalyticsTagManager.TrackScreenAdAfterEndGameQuit();
			GoSongSelectScreen();
		} else {
			MeldaniaAnalyticsTagManager.TrackEventAdAfterEndGameQuit(0);
			ShowEndedAd();
		}
	}

	void ShowVIPNoAd() {
		vipNoAdObject.SetActive(true);
	}

	void HideVIPNoAd() {
		vipNoAdObject.SetActive(false);
	}

	void ShowEndedAd() {
		AdNetworkSession es = AdNetwork.ShowAd(AdLocation.Ended, false, delegate() {
			if (isShow) {
				MeldaniaAnalyticsTagManager.TrackEventVIPNoAd();
				MeldaniaAnalyticsTagManager.TrackScreenVIPNoAd();
				adWaitLogo.ShowThanks();
				MeldaniaAnalyticsTagManager.TrackScreenAdAfterEndGameQuit();
				// The 1 second delay keeps the thanks message on screen before the fade starts.
				Invoke("GoSongSelectScreen", 1.0f);
				ThemeSong.Unmute();
			} else {
				MeldaniaAnalyticsTagManager.TrackScreenAdAfterEndGameQuit();
				GoSongSelectScreen();
			}
		}, 2f, false);
		// isShow records that an ad actually started, so the close callback knows to unmute and
		// thank. A null or already-ended session goes straight on.
		if (es != null && !es.IsEnded) {
			isShow = true;
			ThemeSong.Mute();
			adWaitLogo.ShowMessage();
		}
	}

	/// <summary>
	/// Both the ad callback and the delayed Invoke can reach here; go makes the scene load happen
	/// only once.
	/// </summary>
	void GoSongSelectScreen() {
		if (go)
			return;
		go = true;

		ScreenFader.FadeIn(3f, delegate {
			SceneManager.LoadScene(typeof(SongSelectScreen).Name);
		});
	}
}
