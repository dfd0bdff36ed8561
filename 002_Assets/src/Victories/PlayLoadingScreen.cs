/*
 * Runs the screen between song selection and gameplay. It shows song info and the best score,
 * downloads the level, shows an ad, loads the downloaded data, asks the server for a play request
 * id, and then starts the out tweens. Update advances the stages through flags: iconDone starts
 * the download, downloadSuccess plus doneShowAd (after loadDelay) trigger DoLoadLevel, and a good
 * load (after requestDelay) triggers RequestPlay. readyToPlay plus doneShowAd (after startDelay)
 * then trigger GoPlay. PlayLoadingScreenCross carries the previous screen's choices in through
 * static fields. Failures open message boxes that retry or return to SongSelectScreen.
 */
using Meldania.Engine;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayLoadingScreen : MonoBehaviour
{
	private const float startDelayTime = 0.2f;
	/// <summary>
	/// Countdown before an automatic download retry, reset to 2 seconds on each first failure.
	/// </summary>
	private float retryDelay = 2f;
	
	public AudioClip playSfx;
	public UISlider progressBar;
	public UITexture coverIcon;
	public UILabel songName;
	public UILabel artist;
	public UILabel status;
	public UILabel songName2;
	public GameObject bestScoreRoot;
	public UILabel bestScore;
	public UISprite bestRank;
	public UILabel loading;
	public UILabel bestScoreText;
	float labelRefresh = .01f;
	float startDelay = startDelayTime;
	
	public GameObject animateOut;
	
	public UITexture vipFrontIcon;
	public UITexture vipIcon;
	public UILabel vipNoAdText;
	
	private int requestErrorCount = 0;
	/// <summary>
	/// Evaluated when the component is created: 2 seconds with VIP active, otherwise 7 seconds
	/// before the play request is sent.
	/// </summary>
	float requestDelay = VIPManagerInstance.Instance.IsActive() ? 2f : 7f;
	
	private bool playRequested = false;
	
	private int downloadErrorCount = 0;
	
	PreGameItemMeta[] items;
	/// <summary>
	/// Set only by the ad callback. Loading the level and starting play both wait for it.
	/// </summary>
	bool doneShowAd;

	private bool downloadSuccess = false;
	
	private LevelDownloadTransaction download;

	/// <summary>
	/// Set only when a play request succeeds. OnDestroy uses it to decide whether to reset the game
	/// state.
	/// </summary>
	private bool success = false;
	private bool downloading = false;
	private bool iconDone = false;

	private bool downloadStarted = false;
	private bool retryDownload = false;
	
	private const float doloadLevelDelayTime = 0.5f;
	/// <summary>
	/// Time to wait after the download and the ad finish before the level is loaded.
	/// </summary>
	float loadDelay = doloadLevelDelayTime;

	bool readyToPlay;
	bool started;
	/// <summary>
	/// Set after the first load attempt whatever its result, so Update never loads twice.
	/// </summary>
	private bool hasload;
	
	private bool loadsuccess;
	
	private void DoLoadLevel()
	{
		loadsuccess = LoadLevel();
		// On failure, cached directories matching LevelId + "*" are deleted, which is every
		// directory whose name begins with the id.
		hasload = true;
		
		if(!loadsuccess)
		{
			var paths = FileIOHelper.GetDirectories(ClientSettings.CacheAssetsLocation, TheGame.LevelId + "*");
			foreach(var path in paths)
			{
				FileIOHelper.DeleteDirectory(path);
			}
			
			var msg = Locale.Strings.unableToLoadLevel_msg;
			msg += "\n" + ClientSettings.SupportMessage;
			MsgBox.OK(Locale.Strings.unableToLoadLevel, msg, () =>
			{
				// Dismissing the box releases the download before returning to song selection.
				download.Dispose();
				download = null;
				
				SceneManager.LoadScene(typeof(SongSelectScreen).Name);
			},
			false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
		}
	}
	
	private bool downloadGuardianStart = false;
	
	static System.Action apc = null;
	
	/// <summary>
	/// Finalizes the download and accepts it when the "all" bundle exists. Otherwise, audio is
	/// needed unless a cached video URI exists, and a sequence for the current lane and difficulty
	/// must be non-empty.
	/// </summary>
	private bool LoadLevel()
	{
		download.FinalizeDownload();
		
		var bundle = download.GetDownloadedLevelBundle("all");
		
		if(bundle == null)
		{
			if(string.IsNullOrEmpty(download.GetCachedYoutubeVideoAbsoluteUri()))
			{
				var audio = download.GetDownloadedAudio(TheGame.Audio);
				
				if(audio == null || audio.length == 0)
				{
					return false;
				}
			}
			
			var sequenceData = download.GetDownloadedSequence(TheGame.Lane, TheGame.Difficulty);
			
			if(sequenceData == null || sequenceData.Length == 0)
			{
				if(sequenceData != null)
				{
					return false;
				}
				
				return false;
			}
		}
		
		// Collection runs only on the success path, before gameplay takes over.
		GC.Collect();
		
		return true;
	}
	
	/// <summary>
	/// Enables every UITweener on animateOut to start the exit animation.
	/// </summary>
	private void GoPlay()
	{
		foreach(var icc in animateOut.GetComponents<UITweener>())
		{
			icc.enabled = true;
		}
	}
	
	private void AnimateOutDone()
	{
		DoPlay();
	}
	
	private void DoPlay()
	{
		var eventData = new Dictionary<string, string>();
		
		eventData.Add("ThapsterMode", TheGame.IsThapsterMode.ToString());
		eventData.Add("Song", ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		eventData.Add("Difficulty", GameModeKeys.GetLevelName(TheGame.Difficulty));
		
		// The download transaction and the pre-game items are handed to gameplay, which is why
		// success keeps them alive.
		GamePlayScreen.Play(download, items, true);
	}
	
	private void OnDestroy()
	{
		if(!success)
		{
			// Leaving without a successful play request returns the game state to OffGame.
			TheGame.State = TheGameState.OffGame;
		}
	}
	
	private void Start()
	{
		HideVIPNoAd();
		
		TheGame.State = TheGameState.Loading;
		
		ThemeSong.StopAndUnloadThemeSong();
		
		GlobalManager.PlaySFX(playSfx);
		
		// Items are taken and the static slot cleared, so a later visit does not reuse them.
		items = PlayLoadingScreenCross.items;
		PlayLoadingScreenCross.items = null;
		
		progressBar.sliderValue = 0f;
		
		loading.text = Locale.Strings.loading;
		
		bestScoreText.text = Locale.Strings.SongInfoScreen_bestScore.ToUpper();
		
		if(!string.IsNullOrEmpty(TheGame.LevelId))
		{
			songName.text = ProductsTable.Instance.GetDisplayName(TheGame.LevelId);
			songName2.text = ProductsTable.Instance.GetDisplayName(TheGame.LevelId);
			UIHelper.AutoScaleLabel(songName);
			UIHelper.AutoScaleLabel(songName2);
			
			var artistId = ProductsTable.Instance.GetArtistId(TheGame.LevelId);
			var artistName = ArtistsTable.Instance.GetArtistName(artistId);
			
			// A missing artist name is shown as "-".
			artist.text = !string.IsNullOrEmpty(artistName) ? string.Empty + artistName : "-";
			UIHelper.AutoScaleLabel(artist);
		}
		
		if(AccountScoresTable.Instance.HasRecord(TheGame.IsThapsterMode, TheGame.LevelId, TheGame.Mode, TheGame.Difficulty))
		{
			bestScore.text = AccountScoresTable.Instance.GetBestScore(TheGame.IsThapsterMode, TheGame.LevelId, TheGame.Mode, TheGame.Difficulty).ToString();
			
			var bestAccuracy = AccountScoresTable.Instance.GetBestAccuracy(TheGame.IsThapsterMode, TheGame.LevelId, TheGame.Mode, TheGame.Difficulty);
			
			if(bestAccuracy != null)
			{
				// For example, if GetRank gives A, the sprite becomes "rank_A". With no accuracy,
				// only the UISprite component is destroyed.
				bestRank.spriteName = string.Format("rank_{0}", HitEval.EvalRecord.GetRank(bestAccuracy.Value));
			}
			else
			{
				Destroy(bestRank);
			}
		}
		else
		{
			Destroy(bestScoreRoot);
		}
		
		// A beta-locked account returns here, before the loading process and the ad start, so
		// Update never advances.
		if(!ClientSettings.IsAccountCanPlayBeta)
		{
			MsgBox.OK(Locale.Strings.betaLocked, Locale.Strings.betaLocked_msg, () =>
			{
				SceneManager.LoadScene(typeof(SongSelectScreen).Name);
			},
			false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
			
			return;
		}
		else
		{
			StartLoadingProcess();
		}
		
		InitializeAd();
	}
	
	void ShowVIPNoAd()
	{
		vipFrontIcon.gameObject.SetActive(true);
		
		vipIcon.gameObject.SetActive(true);
		
		vipNoAdText.gameObject.SetActive(true);
	}
	
	void HideVIPNoAd()
	{
		vipFrontIcon.gameObject.SetActive(false);
		
		vipIcon.gameObject.SetActive(false);
		
		vipNoAdText.gameObject.SetActive(false);
	}
	
	void InitializeAd()
	{
		TryShowAd();
	}
	
	void TryShowAd()
	{
		AdNetwork.ShowAd(AdLocation.Loading, false, 
		delegate{
			// This callback is the only place doneShowAd becomes true.
			doneShowAd = true;
			
			MeldaniaAnalyticsTagManager.TrackEventVIPNoAd();
			MeldaniaAnalyticsTagManager.TrackScreenVIPNoAd ();
			
		},
		1, false);
	}
	
	void StartLoadingProcess()
	{
		// Only sets the flag. Update starts the download on the next frame.
		iconDone = true;
	}

	private void RequestPlay()
	{
		// Set before the request goes out, so Update does not send it again while waiting.
		playRequested = true;

		status.text = Locale.Strings.loadingScreen_init;
		
		PlayRequest.Request(TheGame.IsThapsterMode, TheGame.LevelId, PlayLoadingScreenCross.currency, PlayLoadingScreenCross.themeProductId, PlayLoadingScreenCross.guardianInstanceIds, (response) =>
		{
			// Success needs both ok and a non-empty play request id.
			if(response.ok && !string.IsNullOrEmpty(response.playRequestId))
			{
				TheGame.PlayRequestId = response.playRequestId;
				
				success = true;

				readyToPlay = true;

				// If the ad is still pending, a wait status is shown, because GoPlay also waits
				// for doneShowAd.
				if(!doneShowAd)
				{
					status.text = Locale.Strings.loadingScreen_wait;
				}
			}
			else
			{
				requestErrorCount ++;
				
				status.text = Locale.Strings.loadingScreen_unableToStart;
				
				int error = response.errorcode;
				string msg = string.Empty;
				string title = string.Empty;
				
				// connection failed
				if(error == 0) { 
					error = 201;
					title = Locale.Strings.connectionFailed;
					msg = Locale.Strings.connectionFailed_msg;
				} 
				else {
					title = response.isclienterror ? Locale.Strings.clientError : Locale.Strings.serverError;
					
					msg = Locale.Strings.serverError_msg_code;
					msg = msg.Replace("XXXXX", error.ToString());
				}
				
				msg += "\n" + ClientSettings.SupportMessage;
				
				// Retry sends the request again. Cancel releases the download, unloads guardian
				// assets and returns to song selection.
				MsgBox.RetryCancel(string.Concat("[",error,"] ", title), msg, ()=>
				{
					RequestPlay();
				}, 
				() =>
				{
					download.Dispose();
					download = null;
					GuardianAssetHelper.UnloadAllGuardian();
					SceneManager.LoadScene(typeof(SongSelectScreen).Name);
				},
				false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
			}
		});
	}
	
	private void Download()
	{
		string skinProductId = null;
		
		if(items != null)
		{
			// The first skin item wins. Its product id is used for the download and saved as the
			// last selected theme.
			for(var i = 0; i < items.Length; i ++)
			{
				if(items[i].IsSkin)
				{
					skinProductId = items[i].SkinProductId;
					UserTheme.LastSelectedTheme = skinProductId;
					break;
				}
			}
		}

		string[] guardians = PlayLoadingScreenCross.guardianInstanceIds;

		status.text = Locale.Strings.loadingScreen_loading;
		
		downloading = true;

		// Progress is read from the returned transaction by Update while downloading is true.
		download = LevelDownloader.Download(TheGame.LevelId, skinProductId, guardians, delegate(LevelDownloadTransaction t)
		{
			downloading = false;
			
			if(t.IsSuccess)
			{
				downloadSuccess = true;
				
				progressBar.sliderValue = 1f;
			}
			else
			{
				downloadErrorCount ++;
				
				progressBar.sliderValue = 0f;
				
				// A first failure retries automatically after 2 seconds. A second failure resets
				// the count to 0 and asks the player, so a manual retry again gets one automatic
				// retry.
				if(downloadErrorCount < 2)
				{
					retryDownload = true;
					retryDelay = 2f;
				}
				else
				{
					downloadErrorCount = 0;
					
					status.text = Locale.Strings.unableToStart;
					
					var msg = Locale.Strings.serverUnreachable;
					
					msg += "\n" + ClientSettings.SupportMessage;
					
					MsgBox.RetryCancel(Locale.Strings.unableToDownloadLevel, msg, () =>
					{
						Download();
					}, 
					() =>
					{
						download.Dispose();
						download = null;
						
						SceneManager.LoadScene(typeof(SongSelectScreen).Name);
					},
					false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
				}
			}
		});
	}
	
	private void Update()
	{
		// Runs once, on the first frame after StartLoadingProcess, and skips the rest of that
		// frame.
		if(iconDone && !downloadStarted)
		{
			Download();
			
			downloadStarted = true;
			
			return;
		}
		else if(retryDownload)
		{
			// The retry countdown uses frame time. At zero the download restarts and the frame
			// ends.
			retryDelay -= Time.deltaTime;
			
			if(retryDelay <= 0f)
			{
				retryDownload = false;
				
				Download();
				
				return;
			}
		}
		
		if(download != null && downloading)
		{
			var progress = download.TotalProgress();
			
			progressBar.sliderValue = progress;
			
			if(labelRefresh > 0f)
			{
				labelRefresh -= Time.deltaTime;
				
				if(labelRefresh <= 0f)
				{
					labelRefresh = 0.1f;
				}
			}
		}
		
		// Frames of 0.1 seconds or longer do not count down, so one long hitch cannot consume the
		// 0.5-second delay.
		if(doneShowAd && downloadSuccess && !hasload)
		{
			if(loadDelay > 0 && Time.deltaTime < 0.1f)
				loadDelay -= Time.deltaTime;
			
			if(loadDelay <= 0)
			{
				DoLoadLevel();
			}
		}
		
		// Same hitch rule for the request delay. It fires only after a successful load and only
		// once.
		if(hasload && loadsuccess && !playRequested)
		{
			if(requestDelay > 0 && Time.deltaTime < 0.1f)
				requestDelay -= Time.deltaTime;
			
			if(requestDelay <= 0)
			{
				RequestPlay();
			}
		}
		
		if(!started && doneShowAd && readyToPlay)
		{
			if(startDelay > 0)
			{
				status.text = Locale.Strings.loadingScreen_starting;
				
				startDelay -= Time.deltaTime;
				
				// Clamping to zero lets the equality check below fire. For example, 0.2 - 0.25 =
				// -0.05 becomes 0, and GoPlay runs that same frame.
				if(startDelay < 0)
				{
					startDelay = 0;
				}
			}
			
			if(startDelay == 0)
			{
				GoPlay();
				
				started = true;
			}
		}
	}
}

/// <summary>
/// Static hand-off from the previous screen: currency, theme and guardian ids are read by the
/// requests, and items are consumed in Start.
/// </summary>
public class PlayLoadingScreenCross {
	public static string currency;
	public static PreGameItemMeta[] items;
	public static string themeProductId;
	public static string[] guardianInstanceIds;
}
