/*
 * Shows a native-image splash creative from the ZendaTo placement for the active region, then
 * fades to the home scene. Start opens the session, or loads home at once when the region has no
 * placement id. Update waits out adShowDelay, then loads the creative's first content, whose
 * callback sets up and fades in the ad; after the delay Update counts down length and lets a key
 * press skip. OnDestroy ends the session.
 */
using System;

using UnityEngine;

using SceneManager = UnityEngine.SceneManagement.SceneManager;

public class AdSplashScreen_Old : MonoBehaviour {

	public Ad ad;
	float length = 5.0f;
	float adShowDelay = 0.5f;

	private ZendaToShowOption ZendaToOption;
	private ZendaToSession TieInSession;
	private String PlacementId;
	private bool IsZendaToEventLoad;

	bool skipping;
	bool leaving;

	void Start() {
		IsZendaToEventLoad = false;
		ZendaToOption = new ZendaToShowOption();
		ZendaToOption.ClientTargeting.CreativeFormat = ZendaToCreativeFormat.NativeImage;
		PlacementId = AppRegionMeta.Active.GetZendaToSplashPlacementId();
		UnityEngine.Debug.Log("PlacementId " + PlacementId);
		if(!String.IsNullOrEmpty(PlacementId)) {
			TieInSession = ZendaTo.Show(PlacementId, ZendaToOption);
		} else {
			SceneManager.LoadScene(typeof(HomeScreen).Name);
		}
	}

	void OnDestroy() {
		if(TieInSession != null) {
			TieInSession.EndSession();
		}
	}

	
	void ShowAd() {
		ad.gameObject.SetActive(true);
		ad.fading.FadeIn(1.0f, null);
		adShowDelay = 0.0f;
	}
	
	void Update() {
		if (adShowDelay > 0f) {
			adShowDelay -= Time.deltaTime;
			// Runs on the frame the half-second delay first drops below zero: a ready creative
			// starts loading, otherwise the scene fades home.
			if (adShowDelay < 0f) {
				if(!IsZendaToEventLoad && TieInSession != null && TieInSession.IsCreativeReady) {
					IsZendaToEventLoad = true;
					IOInstruction request = new IOInstruction();
					if (TieInSession.AdCreative.Contents.Count > 0)
					{
						TieInSession.AdCreative.Contents[0].Load(LoadLogoCallback);
					}
				} else {
					if(IsZendaToEventLoad && TieInSession != null && TieInSession.IsCreativeFail && TieInSession != null) {
						TieInSession.ForceEndSession();
					}
					ScreenFader.FadeIn(3f, delegate {
						SceneManager.LoadScene(typeof(HomeScreen).Name);
					});
				}
			}
			return;
		}
		
		if (Input.anyKeyDown)
			skipping = true;		
		
		length -= Time.deltaTime;
		// Leaves when the five-second length runs out, or on a key press once the level has been
		// loaded for over a second; leaving blocks a second fade.
		if (!leaving && (length < 0f || (skipping && Time.timeSinceLevelLoad > 1f))) {
			leaving = true;
			ScreenFader.FadeIn(3f, delegate {
				SceneManager.LoadScene(typeof(HomeScreen).Name);
			});
		}
	}
	
	void LoadLogoCallback(UnityEngine.WWW www)
	{
		if (www.isDone)
		{
			ad.SetupAd(www.textureNonReadable);
			ShowAd();
		}
	}
}
