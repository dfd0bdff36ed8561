/*
 * Switches a waiting panel between logo only, logo with message and logo with thanks, and hides
 * the whole object while a ZendaTo placement is displayed, showing it again on dismiss.
 */
using UnityEngine;

public class AdWaitLogo : MonoBehaviour {
	public GameObject logo;
	public GameObject message;
	public GameObject thanks;
	public GameObject vipNoAds;

	void Awake() {
		logo.gameObject.SetActive(false);
		message.gameObject.SetActive(false);
		thanks.gameObject.SetActive(false);

		// These are static events, so OnDestroy must remove both handlers or a destroyed panel
		// would still receive calls.
		AdPlacementBase.OnDisplay += HandleOnDisplay;
		AdPlacementBase.OnDismiss += HandleOnDismiss;
	}

	public void ShowLogoOnly() {
		logo.gameObject.SetActive(true);
		message.gameObject.SetActive(false);
		thanks.gameObject.SetActive(false);
	}

	public void ShowMessage() {
		logo.gameObject.SetActive(true);
		message.gameObject.SetActive(true);
		thanks.gameObject.SetActive(false);
	}

	public void ShowThanks() {
		logo.gameObject.SetActive(true);
		message.gameObject.SetActive(false);
		thanks.gameObject.SetActive(true);
	}

	void HandleOnDisplay (AdPlacementBase obj)
	{
		if (obj is ZendaToPlacement) {
			gameObject.SetActive (false);
		}
	}
	
	void HandleOnDismiss (AdPlacementBase obj)
	{
		if (obj is ZendaToPlacement) {
			gameObject.SetActive (true);
		}
	}

	void OnDestroy () {
		AdPlacementBase.OnDisplay -= HandleOnDisplay;
		AdPlacementBase.OnDismiss -= HandleOnDismiss;
	}
}
