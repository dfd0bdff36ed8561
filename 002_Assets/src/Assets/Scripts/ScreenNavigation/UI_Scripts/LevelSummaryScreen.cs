/*
 * Shows the result of the level just played, read from the static cross_record, and runs what
 * follows on the summary screen. Awake hides the parts that appear later, reads the stored best
 * score and caches a banner ad and an end-of-session ad. Start fills in the animated counts, song,
 * artist and rank, downloads the level icon and queries the leaderboard. The leaderboard reply
 * sets finish, which lets Update ask for a review, count down to the end ad and offer a screenshot
 * share. Replay and Next do nothing while that query is pending.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class LevelSummaryScreen : MonoBehaviour
{
	/// <summary>
	/// Evaluation record that is displayed. It must be filled before this scene's Awake runs,
	/// because Awake compares its score with the stored best.
	/// </summary>
	public static HitEval.EvalRecord cross_record;

	/// <summary>
	/// When true, ShowLeaderboard only shows an error and returns. finish then never becomes true,
	/// so the review prompt, the ad countdown and the automatic share never start.
	/// </summary>
	public static bool isSuspectedHack;

	public GameObject[] shiftDown;
	public SongBadges songBadges;
	public GameObject leaderboard;
	public GameObject leaderboardHeader;
	public LeaderboardControl leaderboardControl;

	public UILabel totalScore;

	public UILabel thapster;
	public UILabel thapsterName;

	public UILabel perfect;
	public UILabel perfectName;

	public UILabel great;
	public UILabel greatName;

	public UILabel cool;
	public UILabel coolName;

	public UILabel bad;
	public UILabel badName;

	public UILabel miss;
	public UILabel missName;

	public UILabel maxcombo;
	public UILabel maxcomboName;

	public UITexture image;

	public UILabel songName;
	public UILabel artist;
	public UILabel messageLabel;
	public UILabel levelDesignerLabel;

	public GameObject expObject;
	public UILabel level;
	public UILabel expGain;
	public UILabel tcgain;

	public UISprite gradeSprite;

	public GameObject highScore;
	public GameObject resend;

	public UIGrid evalTableLeft;
	public UIGrid evalTableRight;

	public GameObject buttonsRoot;

	LevelDownloadTransaction downloadIcon = null;

	DatabaseHubTransaction submitTransaction;
	DatabaseHubTransaction lbqueryTransaction;

	int levelBefore;

	AdNetworkSession bannerAd;
	AdNetworkSession endedAd;
	/// <summary>
	/// Set when the end ad callback reports that the ad was cached or shown.
	/// </summary>
	bool endedAdShown;

	public AudioClip sfx_ABC;
	public AudioClip sfx_DEF;
	public AudioClip sfx_SSS;

	//	UI text locale

	public UILabel finalScoreText;
	public UILabel thapsterText;
	public UILabel perfectText;
	public UILabel greatText;
	public UILabel coolText;
	public UILabel badText;
	public UILabel missText;
	public UILabel bestComboText;
	public UILabel retryText;
	public UILabel doneText;
	public UILabel shareText;

	public UILabel swtichLeaderboardText;


	public int bestScore = 0;

	/// <summary>
	/// Set by Replay. Update then force-stops any share dialog and marks the share as asked, so no
	/// automatic share opens.
	/// </summary>
	bool isReplaying;

	/// <summary>
	/// Non-null while the replay dialog is open. The banner's cache callback checks it so that the
	/// banner is not shown over the dialog.
	/// </summary>
	PreGameDialog preGameDialog;

	void SendAnalytic(String action)
	{
		MeldaniaAnalyticsTagManager.TrackEventSongSessionSummary(action);
	}

	void Awake()
	{
		TheGame.SessionEndPlayCount++;

		levelBefore = AccountPortal.CurrentAccountLevel;

		expObject.SetActive(false);
		leaderboard.SetActive(false);
		leaderboardHeader.SetActive(false);
		resend.SetActive(false);

		// The best score is read before this play is submitted, so it is the score to beat.
		bestScore = AccountScoresTable.Instance.GetBestScore(TheGame.IsThapsterMode ? true : false, TheGame.LevelId, TheGame.Mode, TheGame.Difficulty);

		// A tie does not count as a new high score. With a best of 1000 and a score of 1000, the
		// badge stays hidden.
		if (cross_record.score <= bestScore)
		{
			highScore.SetActive(false);
		}

		// The callback shows the banner once it is ready, but only if no replay dialog is open at
		// that moment.
		bannerAd = AdNetwork.CacheAd(AdLocation.LevelSummary_Banner, false, () =>
		{
			if (preGameDialog == null)
			{
				ShowBanner();
			}
		}, true);

		// A non-null session is enough to move the shiftDown objects back to their local origin,
		// before any banner is actually shown.
		if (bannerAd != null && shiftDown != null)
		{
			foreach (var g in shiftDown)
			{
				g.transform.localPosition = Vector3.zero;
			}
		}

		endedAd = AdNetwork.CacheAd(AdLocation.Summary, false, null, true);



		// The hardware back button acts like Done. It is unregistered in OnDestroy.
		HardwareBack.Register(Next);

		songBadges.Setup(TheGame.LevelId);

		// The name labels start fully transparent, so they are hidden until something raises their
		// alpha.
		SetZeroAlpha(thapsterName);
		SetZeroAlpha(perfectName);
		SetZeroAlpha(greatName);
		SetZeroAlpha(coolName);
		SetZeroAlpha(badName);
		SetZeroAlpha(missName);
		SetZeroAlpha(maxcomboName);

		// The extra evaluation row is shown only in that mode. Both grids are then repositioned so
		// their layout follows the toggled row.
		thapster.gameObject.SetActive(TheGame.IsThapsterMode ? true : false);
		thapsterName.gameObject.SetActive(TheGame.IsThapsterMode ? true : false);

		evalTableLeft.Reposition();
		evalTableRight.Reposition();

		// Scaling the buttons to zero hides them without deactivating them.
		buttonsRoot.transform.localScale = Vector3.zero;

		shareAsked = false;

		SendAnalytic("Show");
		isReplaying = false;
	}

	bool isCountingDownShowAd;

	public void ShowBanner()
	{
		if (bannerAd != null && bannerAd.ActivePlacement != null)
		{
			bannerAd.ActivePlacement.internalShow();
			bannerAd.ActivePlacement.Unhide();
		}
	}

	void HideBanner()
	{
		if (bannerAd != null && bannerAd.ActivePlacement != null)
		{
			bannerAd.ActivePlacement.Hide();
		}
	}

	void SetZeroAlpha(UILabel label)
	{
		Color c = label.color;
		c.a = 0;
		label.color = c;
	}

	void SetLocaleText()
	{
		finalScoreText.text = Locale.Strings.summary_finalScore;
		thapsterText.text = Locale.Strings.HomeScreen_thapsterColored;
		perfectText.text = Locale.Strings.summary_perfect;
		greatText.text = Locale.Strings.summary_great;
		coolText.text = Locale.Strings.summary_cool;
		badText.text = Locale.Strings.summary_bad;
		missText.text = Locale.Strings.summary_miss;
		bestComboText.text = Locale.Strings.SongInfoScreen_bestCombo;
		retryText.text = Locale.Strings.retry;
		doneText.text = Locale.Strings.summary_done;
		shareText.text = Locale.Strings.share;
	}

	// Use this for initialization
	void Start()
	{
		SetLocaleText();




		TheGame.State = TheGameState.Summary;

		ThemeSong.LoadAndPlayThemeSong();

		if (String.IsNullOrEmpty(TheGame.LevelId))
		{
			// Game never initialized, from test cases
			return;
		}

		// Each count animates up from 0. The fourth argument steps by 0.2 from one row to the
		// next, from 0.8 up to 2.0.
		AnimateNumber.Animate(totalScore, 0, (int)cross_record.score, 1.0f, 1.0f, 0f, 5, "");

		AnimateNumber.Animate(thapster, 0, (int)cross_record.marvelous, 0.8f, 0.5f, 0f, 1, "");

		AnimateNumber.Animate(perfect, 0, (int)cross_record.perfect, 1.0f, 0.5f, 0f, 1, "");

		AnimateNumber.Animate(great, 0, (int)cross_record.great, 1.2f, 0.5f, 0f, 1, "");

		AnimateNumber.Animate(cool, 0, (int)cross_record.cool, 1.4f, 0.5f, 0f, 1, "");

		AnimateNumber.Animate(bad, 0, (int)cross_record.bad, 1.6f, 0.5f, 0f, 1, "");

		AnimateNumber.Animate(miss, 0, (int)cross_record.miss, 1.8f, 0.5f, 0f, 1, "");

		AnimateNumber.Animate(maxcombo, 0, (int)cross_record.maxcombo, 2.0f, 0.5f, 0f, 1, "");

		string levelDisplayName = ProductsTable.Instance.GetDisplayName(TheGame.LevelId);
		if (!String.IsNullOrEmpty(levelDisplayName))
		{
			songName.text = levelDisplayName;
		}
		else
		{
			songName.text = "-";
		}
		UIHelper.AutoScaleLabel(songName);

		string artistid = ProductsTable.Instance.GetArtistId(TheGame.LevelId);
		string artistName = ArtistsTable.Instance.GetArtistName(artistid);
		if (!String.IsNullOrEmpty(artistName))
		{
			// The bracketed hex value is an NGUI colour tag that colours the artist name.
			artist.text = "[66FF99]" + artistName;
		}
		else
		{
			artist.text = "-";
		}
		UIHelper.AutoScaleLabel(artist);

		messageLabel.text = ProductsTable.Instance.GetMessage_Ending(TheGame.LevelId);

		levelDesignerLabel.text = Locale.Strings.levelDesigner + " : " + ProductsTable.Instance.GetAttribute(TheGame.LevelId, "MidiComposer");

		// The sprite name is built from the enum name, so Rank.SS gives "rank_SS". The atlas needs
		// a sprite for every rank except None.
		Rank rank = cross_record.GetRank( TheGame.IsThapsterMode);
		if (rank == Rank.None)
		{
			gradeSprite.gameObject.SetActive(false);
		}
		else
		{
			gradeSprite.spriteName = "rank_" + rank;
			MeldaniaAnalyticsTagManager.TrackEventSongGrade(songName.text, rank);
		}


		// Ranks fall into three sound groups. Rank.None, or any rank outside these groups, plays
		// no sound.
		if (rank == Rank.D || rank == Rank.E || rank == Rank.F)
		{
			GlobalManager.PlaySFX(sfx_DEF);
		}
		else if (rank == Rank.A || rank == Rank.B || rank == Rank.C)
		{
			GlobalManager.PlaySFX(sfx_ABC);
		}
		else if (rank == Rank.S || rank == Rank.SS || rank == Rank.SSS)
		{
			GlobalManager.PlaySFX(sfx_SSS);
		}


		// If the download fails, the image keeps its current texture.
		downloadIcon = LevelDownloader.Download(TheGame.LevelId, delegate(LevelDownloadTransaction t)
		{
			if (t.IsSuccess)
			{
				t.FinalizeDownload();
				Texture2D tex = t.GetDownloadedGraphic("icon");
				if (tex != null)
				{
					image.mainTexture = tex;
				}
			}
			// Clearing the field marks the download as finished, so OnDestroy does not abort it.
			downloadIcon = null;
		}, GameModeKeys.GetGraphicFileKey("icon"));


		ShowLeaderboard();
	}

	/// <summary>
	/// The scene may close while the download, the ads or the music are still running, so each is
	/// ended or stopped here, and the game state returns to off-game.
	/// </summary>
	void OnDestroy()
	{
		if (endedAd != null)
		{
			endedAd.EndSession();
		}

		if (bannerAd != null)
		{
			bannerAd.EndSession();
		}

		HardwareBack.Unregister(Next);
		if (downloadIcon != null)
		{
			downloadIcon.Abort();
		}
		SequenceData.Stop();
		TheGame.State = TheGameState.OffGame;
	}

	bool ButtonClickable
	{
		get
		{
			// Prevent the summary buttons from clickable while query transaction happens.

			if (lbqueryTransaction != null)
			{
				return false;
			}
			if (submitTransaction != null)
			{
				return false;
			}

			return true;
		}
	}

	void Replay()
	{
		if (!ButtonClickable)
		{
			return;
		}
		HideBanner();

		// The banner is hidden while the dialog is open. The dialog's close callback clears
		// preGameDialog and shows the banner again.
		preGameDialog = PreGameDialog.Show(TheGame.LevelId, TheGame.IsThapsterMode, () =>
		{
			preGameDialog = null;
			ShowBanner();
		}
		, false, () =>
		{
			SendAnalytic("Replay");
		});

		isReplaying = true;
	}

	void Next()
	{
		if (!ButtonClickable)
		{
			return;
		}
		SendAnalytic("DoneClick");

		// The scene is loaded by class name, so the scene must be named exactly like
		// AdAfterEndGameScreen.
		ScreenFader.FadeIn(3f, delegate
		{
			SceneManager.LoadSceneAsync(typeof(AdAfterEndGameScreen).Name);
		});


	}

	void SetupAndShowExp(ScoreSubmitResponse response)
	{
		level.text = "Lv.[43C6DB]" + AccountPortal.CurrentAccountLevel;

		// Each gain is nullable. Only the gains that are present are animated, shown with a "+"
		// prefix.
		if (response.expGain != null)
		{
			AnimateNumber.Animate(expGain, 0, (int)response.expGain, 0f, 1f, 0f, 1, "+");
		}
		if (response.tcGain != null)
		{
			AnimateNumber.Animate(tcgain, 0, (int)response.tcGain, 0f, 1f, 0f, 1, "+");
		}

		expObject.SetActive(true);
	}


	void TryShowAd()
	{
		if (endedAd == null)
		{
			return;
		}

		endedAd.TryShowCachedAd(ShowCachedAdCallbackHandler);
	}

	void ShowCachedAdCallbackHandler(bool adCachedOrShown, bool isIncentSuccess, AdNetworkType adNetworkType)
	{
		if (adCachedOrShown)
		{
			endedAdShown = true;
		}
	}

	void StartCountDownShowAd()
	{
		isCountingDownShowAd = true;
		// Each call restarts the countdown at the full three seconds.
		showAdCountDown = countDownShowAdTime;
	}

	float showAdCountDown = 0.0f;
	const float countDownShowAdTime = 3.0f;

	void ShowLeaderboard()
	{
		if (isSuspectedHack)
		{
			MsgBox.OK(Locale.Strings.error, Locale.Strings.unableToSubmitScoreHacked, delegate()
			{
				return;
			});
			return;
		}

		resend.SetActive(false);
		leaderboardControl.Setup(TheGame.IsThapsterMode, TheGame.LevelId, TheGame.Mode, TheGame.Difficulty);
		// The transaction field stays set until the reply arrives, and ButtonClickable blocks
		// Replay and Next until then. The header and the ad countdown start even when the reply is
		// not ok; only the leaderboard itself needs ok.
		lbqueryTransaction = leaderboardControl.ReQuery(delegate(ResponseBase l)
		{
			lbqueryTransaction = null;
			finish = true;
			leaderboardHeader.SetActive(true);
			if (l.ok)
			{
				leaderboard.SetActive(true);
			}

			StartCountDownShowAd();
		});


	}

	public void ShareBestMoment()
	{
		ShareScreenshotDialog.Show();
	}

	bool finish;
	bool reviewAsked;
	float reviewAskDelay = 3.0f;
	bool screenshotCaptured;
	bool shareAsked;

	// Update is called once per frame
	void Update()
	{
		// The review prompt comes three seconds of frames after the leaderboard reply and is asked
		// at most once per screen.
		if (finish && !reviewAsked)
		{
			reviewAskDelay -= Time.deltaTime;
			if (reviewAskDelay <= 0)
			{
				Prime31.EtceteraAndroid.askForReview(2, 24, 48, "Do you like Thapster?", "Please rate and review our game to help us improve in the next version :)");
				reviewAsked = true;
			}
		}

		if (isCountingDownShowAd)
		{
			// Any touch resets the countdown, so the ad appears only after three seconds without a
			// touch. A touch at 2.5 s starts the full three seconds again.
			if (Input.touchCount > 0)
			{
				showAdCountDown = countDownShowAdTime;
			}
			else
			{
				showAdCountDown -= Time.deltaTime;
			}

			if (showAdCountDown <= 0)
			{
				isCountingDownShowAd = false;
				TryShowAd();
			}
		}


		// The space key opens the share dialog directly, without checking the other flags.
		if (Input.GetKeyUp("space"))
		{
			ShareScreenshotDialog.Show();
		}

		if (isReplaying && !shareAsked)
		{
			if (ShareScreenshotDialog.instance != null)
			{
				ShareScreenshotDialog.instance.ForceStop();
			}

			shareAsked = true;
		}

		// The automatic share needs the leaderboard reply, a review already asked and a Facebook
		// connection. It uses >=, so a score equal to the best offers a share even though Awake
		// hid the high-score badge.
		if (finish && reviewAsked && !shareAsked)
		{
			if (FacebookConnect2.IsConnected)
			{
				if (cross_record.score >= bestScore)
				{
					ShareScreenshotDialog.Show();
					shareAsked = true;
				}
			}
		}
	}

}
