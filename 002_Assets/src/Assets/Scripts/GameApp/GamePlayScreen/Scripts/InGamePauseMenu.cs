/*
 * Runs the in-game pause overlay. Show opens it with a forward tween, makes the hardware back
 * button call CallResume, plays the pause sound and hides the guardians camera. Hide undoes each
 * of those steps and plays the tween backward. AnimationPauseDone reads the shared isOpening flag
 * to decide whether the root stays active or is switched off. Every button handler calls Hide
 * first and then passes control on: a countdown back into play, the pre-game dialog, the options
 * screen, or a quit confirmation box. SendAnalytic reports each action.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InGamePauseMenu : MonoBehaviour
{

	public GamePlayScreen gamePlayScreen;
	public GameObject root;
	public GameObject inGameOption;//menu

	public UILabel resumeLabel;
	public UILabel restartLabel;
	public UILabel optionsLabel;
	public UILabel quitLabel;

	public GameObject speedAdjusterRoot;

	public YoutubeQualityWidget youtubeQualityWidget;

	public TweenScale tween;

	public AudioClip sfx_pause;

	private void SendAnalytic(string action)
	{
		// Sends every pause-menu action under one song-session event, with the button name as the
		// action string.
		MeldaniaAnalyticsTagManager.TrackEventSongSessionPauseAction(action);
	}

	/// <summary>
	/// Starts null in Awake; the banner helpers and OnDestroy check for null before using it.
	/// </summary>
	AdNetworkSession bannerAd;

	// Use this for initialization
	void Awake ()
	{
		this.bannerAd = null;

		root.SetActive(false);
		inGameOption.SetActive(false);

		// Both subscriptions are removed in OnDestroy so the widget does not keep calling into a
		// destroyed menu.
		this.youtubeQualityWidget.Toggled += YoutubeQualityWidget_Toggled;
		this.youtubeQualityWidget.VIPInfoDialogOpened += YoutubeQualityWidget_VIPInfoDialogOpened;

		//sync localize
		resumeLabel.text = Locale.Strings.ingameResume;
		restartLabel.text = Locale.Strings.ingameRestart;
		optionsLabel.text = Locale.Strings.ingameOptions;
		quitLabel.text = Locale.Strings.ingameQuit;

		// Hide here sets isOpening to false and plays the tween backward, so the menu starts in
		// its closed state.
		Hide();

		// The quality widget only appears on YouTube video levels.
		if (!ProductsTable.Instance.IsYouTubeVideoLevel(TheGame.LevelId))
		{
			this.youtubeQualityWidget.gameObject.SetActive(false);
		}
	}

	void YoutubeQualityWidget_VIPInfoDialogOpened (VIPInfoDialog obj)
	{
		HideBanner();
	}

	void YoutubeQualityWidget_Toggled (bool on)
	{
		// The quality widget and the speed adjuster share the space: while the widget is toggled
		// on, the speed adjuster is hidden.
		this.speedAdjusterRoot.gameObject.SetActive(!on);
	}

	private void ShowBanner()
	{
		// No banner is shown while VIP is active.
		if (VIPManagerInstance.Instance.IsActive()) return;

		if (this.bannerAd != null && this.bannerAd.ActivePlacement != null)
		{
			this.bannerAd.ActivePlacement.internalShow();
			this.bannerAd.ActivePlacement.Unhide();
		}
	}

	private void HideBanner()
	{
		if (this.bannerAd != null && this.bannerAd.ActivePlacement != null)
		{
			this.bannerAd.ActivePlacement.Hide();
		}
	}

	bool isOpening = true;
	
	public void Show()
	{
		// While the menu is open, the back button acts as Resume; Hide unregisters the handler
		// again.
		HardwareBack.Register(CallResume, -5, false);

		ShowBanner();



		SendAnalytic("Show");

		root.SetActive(true);

		isOpening = true;
		tween.Play(true);

		if (gamePlayScreen.guardiansManager != null)
			gamePlayScreen.guardiansManager.HideCamera();
	
		GlobalManager.PlaySFX(sfx_pause);

	}

	public void Hide()
	{
		HardwareBack.Unregister(CallResume);

		HideBanner();

		isOpening = false;
		tween.Play(false);

		if (gamePlayScreen.guardiansManager != null)
			gamePlayScreen.guardiansManager.ShowCamera();
	}

	void AnimationPauseDone()
	{
		// After the opening tween the flag is cleared. After the closing tween the root is
		// switched off and the flag is set back to true, ready for the next Show.
		if (isOpening)
		{
			isOpening = false;
		}
		else
		{
			root.SetActive(false);
			isOpening = true;
		}
	}

	public void CallResume()
	{
		SendAnalytic("Resume");

		Hide();

		// For video media, the preferred YouTube quality is reapplied on resume. The countdown
		// runs here only when that call returns false, or when the media is not video.
		if (gamePlayScreen.timer.IsVideoMedia)
		{
			var result = (gamePlayScreen.timer.Media as SongMedia_Video).Controller.ChangeYoutubeQuality(YoutubeQualityPreset.Get(Options.PreferredYoutubeQuality));
			if (result)
			{
				// nothing
			}
			else
			{
				gamePlayScreen.gameVis.DoCountDown(false);
			}
		}
		else
		{
			gamePlayScreen.gameVis.DoCountDown(false);
		}
	}

	public void CallRestart()
	{
		Hide();
		// Restart goes through the pre-game dialog without applying a difficulty change. Its first
		// callback resumes with a countdown, and its second records the Restart analytic.
		PreGameDialog_New.applyDifficultyChange = false;
		PreGameDialog_New.Show(TheGame.LevelId, TheGame.IsThapsterMode.Value, 
		delegate()
		{
			gamePlayScreen.gameVis.DoCountDown(false);
		}, 
		true,
		delegate()
		{
			SendAnalytic("Restart");
		}, null);
	}

	public void CallOptions()
	{
		SendAnalytic("Options");

		Hide();

		gamePlayScreen.ShowInGameOptions(
			delegate()
			{
				SendAnalytic("Resume");
			}
			);
	}

	public void CallQuit()
	{
		Hide();

		// The timer is paused explicitly because the confirmation box stays up until the player
		// picks Cancel (countdown resume) or Quit (a 2-second fade, then the song-select scene
		// loaded by class name).
		gamePlayScreen.timer.Pause();

		

		MsgBox.Show(Locale.Strings.quit, Locale.Strings.inGameQuitConfirm,
		new [] { Locale.Strings.inGameCancel, Locale.Strings.ingameQuit},
		new Action[] { delegate() {
			
			SendAnalytic("Resume");

			gamePlayScreen.gameVis.DoCountDown(false);
		}, delegate() {
			SendAnalytic("Quit");

			ScreenFader.FadeIn(2f, delegate() {
				SceneManager.LoadScene(typeof(SongSelectScreen).Name);
			});
		}},
		true, "qa2");
	}

	void OnDestroy()
	{
		this.youtubeQualityWidget.Toggled -= YoutubeQualityWidget_Toggled;
		this.youtubeQualityWidget.VIPInfoDialogOpened -= YoutubeQualityWidget_VIPInfoDialogOpened;

		// handle killing bannerAd here in case we are kicked out along the way
		if (this.bannerAd != null)
		{
			if (this.bannerAd.ActivePlacement != null)
			{
				this.bannerAd.ActivePlacement.Hide();
			}

			this.bannerAd.EndSession();
		}
	}
}
