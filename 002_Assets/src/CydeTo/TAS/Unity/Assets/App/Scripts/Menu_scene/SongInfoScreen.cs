/*
 * Shows details for the product in the static productId, which must be set before Start, with an
 * optional back-screen override, and starts the player bar and the buy-song tutorial.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using System;

public class SongInfoScreen : MonoBehaviour {

	public static string productId;
	public static string overrideBackScreen;
	public SongInfoControl songInfoControl;
	public BackButton backButton;
	public PlayerBar playerBar;
	public FacebookSignIn fbSignin;

	private static Action arg;

	void OnDestroy()
	{
		
	}

	void Start () {
		// Back navigation is blocked while a purchase transaction exists or Facebook sign-in is
		// processing.
		backButton.allowFilter = (b) => { return songInfoControl.purchaseTransaction == null && !fbSignin.processing; };

		if(!string.IsNullOrEmpty(overrideBackScreen))
		{
			backButton.screen = overrideBackScreen;
		}

		songInfoControl.SetProduct(productId);
		playerBar.ToggleOn();
		bool success = Tutorial.TryInject(TutorialType.BuySong);
	}
	
	void SwitchMode()
	{
		// Flips the mode after a two-second fade, then reloads this scene by its class name.
		ScreenFader.FadeIn(2.0f, ()=>
		                   {
				TheGame.IsThapsterMode = !TheGame.IsThapsterMode;
				SceneManager.LoadSceneAsync(typeof(SongInfoScreen).Name);	
			});
	}
}
