/*
 * Drives a Unity loading screen through a chain of flags that Update polls every frame. Start sets
 * iconDone, and Update then starts the level download, which either sets downloadSuccess or
 * schedules a retry. Once the ad is done and the download has succeeded, the level is loaded after
 * loadDelay. If loading worked, a play request is sent after requestDelay, and its response sets
 * readyToPlay. After startDelay, DoPlay hands the download and pre-game items to GamePlayScreen.
 * Failures show dialogs whose cancel path fades back to SongSelectScreen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Meldania.Engine;

public class PlayLoadingScreen_New : MonoBehaviour
{
	private const float startDelayTime = 0.2f;
	private const float doloadLevelDelayTime = 0.5f;
	
	private PreGameItemMeta[] items;
	private bool doneShowAd = false;
	private LevelDownloadTransaction download = null;
	private bool success = false;
	private bool downloading = false;
	private bool iconDone = false;
	private bool downloadStarted;
	private bool readyToPlay;
	private bool started = false;
	private bool hasload = false;
	private bool loadsuccess = false;
	
	public Slider progressBar;
	public Text songName;
	public Text status;
	public AudioClip playSfx;
	public GameObject animateOut;
	
	private int requestErrorCount;
	private bool playRequested;
	private int downloadErrorCount;
	private bool downloadSuccess;
	private bool retryDownload;
	private bool downloadGuardianStart;
	/// <summary>
	/// Countdown in seconds used before an automatic download retry; it is reset to 2 on each
	/// retry.
	/// </summary>
	private float retryDelay = 2f;
	private float labelRefresh = 0.01f;
	private float startDelay = startDelayTime;
	/// <summary>
	/// Evaluated once when the component instance is created, so a VIP waits 2 seconds before the
	/// play request and everyone else waits 7.
	/// </summary>
	private float requestDelay = VIPManagerInstance.Instance.IsActive() ? 2f : 7f;
	private float loadDelay = doloadLevelDelayTime;
	
	void Awake()
	{
		// The canvas is bound to the first camera tagged uGUICamera; with no such camera it keeps
		// its existing settings.
		GameObject[] cameras = GameObject.FindGameObjectsWithTag("uGUICamera");
		Canvas canvas = GetComponent<Canvas>();
		if(cameras.Length > 0){
			Camera cam = cameras[0].GetComponent<Camera>();
			canvas.worldCamera = cam;
			canvas.sortingLayerName = "UI";
		}
	}

	private void DoLoadLevel ()
	{
		loadsuccess = LoadLevel();
		
		// Set whatever the result, so Update never calls DoLoadLevel a second time.
		hasload = true;
		
		if (!loadsuccess) {
			// Deletes every cache directory whose name starts with the level id.
			string[] directories = FileIOHelper.GetDirectories(ClientSettings.CacheAssetsLocation, TheGame.LevelId + "*");
			foreach(string dir in directories){
				FileIOHelper.DeleteDirectory(dir);
			}
			
			string msg = Locale.Strings.unableToLoadLevel_msg;
			msg = msg + "\n" + ClientSettings.SupportMessage;
			MsgBox.OK(
				Locale.Strings.unableToLoadLevel,
				msg,
				() => {
					// return to song select
					download.Dispose();
					download = null;
					ScreenFader.FadeIn(3f, () => {
						SceneManager.LoadScene(typeof(SongSelectScreen).Name);
					});
				}
			);
			return;
		}
	}
	
	private bool LoadLevel ()
	{
		// Called before any downloaded asset is read.
		download.FinalizeDownload();
		
		// load the level data
		AssetBundle ab = download.GetDownloadedLevelBundle("all");
		// When an "all" bundle exists, the level counts as loaded. Otherwise the audio must be
		// non-empty, unless a cached YouTube URI exists, and so must the sequence for the current
		// lane and difficulty.
		if (ab != null) {
			
		}else
		{
			if (string.IsNullOrEmpty(download.GetCachedYoutubeVideoAbsoluteUri())) {
				AudioClip ac = download.GetDownloadedAudio(TheGame.Audio);
				// A missing clip and a clip of zero length both fail the load.
				if(ac == null || ac.length == 0){
					if (ac != null) {
						
					}
					return false;	
				}
			}
			
			byte[] seq = download.GetDownloadedSequence(TheGame.Lane, TheGame.Difficulty);
			if(seq == null || seq.Length == 0){
				if(seq != null){
					return false;	
				}
				return false;
			}
		}
		
		// perform a full garbage collect
		// this will minimize running out of memory issues
		System.GC.Collect();
		
		return true;
	}

	void GoPlay ()
	{
		DoPlay ();
	}
	
	void AnimateOutDone()
	{
		DoPlay();
	}
	void DoPlay ()
	{
		var d = new Dictionary<string, string>();
		d.Add("ThapsterMode",TheGame.IsThapsterMode.ToString());
		d.Add("Song",ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		d.Add("Difficulty",GameModeKeys.GetLevelName(TheGame.Difficulty));
		// The same download object filled by Download is passed on, together with the items taken
		// in Start.
		GamePlayScreen.Play(download, items, false);
	}
	void OnDestroy()
	{
		// success is set only by a successful play request, so leaving the screen earlier puts the
		// game back in the OffGame state.
		if(!success){
			TheGame.State = TheGameState.OffGame;
		}
	}

	// Use this for initialization
	void Start ()
	{
		HideVIPNoAd();
		
		TheGame.State = TheGameState.Loading;
		ThemeSong.StopAndUnloadThemeSong();
		
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonPlay);
		
		items = PlayLoadingScreenCross.items;
		// The static is cleared after reading, so these items are consumed by this screen only.
		PlayLoadingScreenCross.items = null;
		
		if (VIPManagerInstance.Instance.IsActive()) {
		}
		
		progressBar.value = 0.0f;
		
		if (!string.IsNullOrEmpty(TheGame.LevelId)) {
			songName.text = ProductsTable.Instance.GetDisplayName(TheGame.LevelId);
		}
		
		
		// Returning here skips StartLoadingProcess and InitializeAd, so no download or ad starts.
		if (!ClientSettings.IsAccountCanPlayBeta) {
			// msg box
			MsgBox.OK(
				Locale.Strings.betaLocked,
				Locale.Strings.betaLocked_msg,
				() => {
					ScreenFader.FadeIn(3f, () => {
						SceneManager.LoadScene(typeof(SongSelectScreen).Name);
					});
				}
			);
			return;
		}
		
		
		StartLoadingProcess ();
		InitializeAd ();
	}
	
	void ShowVIPNoAd(){
	}
	
	void HideVIPNoAd(){
	}
	
	void InitializeAd ()
	{
		if(TheGame.PlayByWatchAds)
		{
			// Players who play by watching ads skip the loading ad entirely.
			doneShowAd = true;
			return;
		}
		
		
		TryShowAd();
	}
	
	void TryShowAd(){
		// doneShowAd is set only in this callback, and Update waits on it before loading the
		// level.
		AdNetwork.ShowAd(AdLocation.Loading, false, () => {
			doneShowAd = true;
			MeldaniaAnalyticsTagManager.TrackEventVIPNoAd();
			MeldaniaAnalyticsTagManager.TrackScreenVIPNoAd();
		},1.0f,false);
	}

	void StartLoadingProcess ()
	{
		// Update sees this flag on the next frame and begins the download.
		iconDone = true;
	}

	void RequestPlay ()
	{
		playRequested = true;
		status.text = Locale.Strings.loadingScreen_init;
		PlayRequest.Request(
			TheGame.IsThapsterMode,
			TheGame.LevelId,
			PlayLoadingScreenCross.currency,
			PlayLoadingScreenCross.themeProductId,
			PlayLoadingScreenCross.guardianInstanceIds,
			(response) => {

				// success
				if (response.ok && !string.IsNullOrEmpty(response.playRequestId)) {
					TheGame.PlayRequestId = response.playRequestId;
					success = true;
					readyToPlay = true;
					
					// wait
					if (!doneShowAd) {
						status.text = Locale.Strings.loadingScreen_wait;
					}
				} else {
					requestErrorCount++;
					
					status.text = Locale.Strings.loadingScreen_unableToStart;
				
					int errorCode = response.errorcode;
					
					string msg = string.Empty;
					string desc = string.Empty;

					// An error code of 0 is treated as a connection failure and shown as code 201.
					if (errorCode == 0) {
						errorCode = 201;
						desc = Locale.Strings.connectionFailed;
						msg = Locale.Strings.connectionFailed_msg;
					} else {
						desc = response.isclienterror ? Locale.Strings.clientError : Locale.Strings.serverError;
						msg = Locale.Strings.serverError_msg_code;
						msg = msg.Replace("XXXXX", errorCode.ToString());
					}
					
					msg = msg + "\n" + ClientSettings.SupportMessage;
					
					// playRequested stays true, so Retry calls RequestPlay directly and Update
					// never re-sends the request.
					MsgBox.RetryCancel(
						"[" + errorCode + "] " + desc,
						msg,
						RequestPlay,
						() => {
							download.Dispose();
							download = null;
							
							GuardianAssetHelper.UnloadAllGuardian();
							
							ScreenFader.FadeIn(3f, () => {
								SceneManager.LoadScene(typeof(SongSelectScreen).Name);
							});
						}
					);
				}
			}
		);
	}

	void Download ()
	{
		string themeProductId = null;
			
		if (items != null) {
			for (int i = 0; i < items.Length; i++) {
				// The first skin item found chooses the theme, which is also saved as the last
				// selected theme.
				if (items[i].IsSkin) {
					themeProductId = items [i].SkinProductId;
					UserTheme.LastSelectedTheme = themeProductId;
					break;
				}
			}
		}
		
		// guardian start
		string[] guardians = PlayLoadingScreenCross.guardianInstanceIds;
		
		//begin the download
		status.text = Locale.Strings.loadingScreen_loading;
		downloading = true;
		download = LevelDownloader.Download(TheGame.LevelId, themeProductId, guardians, (t) => {
			downloading = false;
			if (t.IsSuccess) {
				downloadSuccess = true;
			}else{
				downloadErrorCount++;
				progressBar.value = 0.0f;
				// The first failure retries automatically after 2 seconds. The second shows a
				// dialog and resets the count, so a manual Retry again gets one automatic retry.
				if (downloadErrorCount < 2) {
					retryDownload = true;
					retryDelay = 2f;
				} else {
					downloadErrorCount = 0;
					status.text = Locale.Strings.unableToStart;
					
					string msg = Locale.Strings.serverUnreachable;
					msg = msg + "\n" + ClientSettings.SupportMessage;
					MsgBox.RetryCancel( 
						Locale.Strings.unableToDownloadLevel, 
						msg,
						Download,
						() => {
							// return to song select
							download.Dispose();
							download = null;
							
							ScreenFader.FadeIn(3f, () => {
								SceneManager.LoadScene(typeof(SongSelectScreen).Name);
							});
						}
					);
				}

			}
		});
	}
	
	private void Update ()
	{
		// Returns right after starting the download, so the rest of the frame's checks wait until
		// the next frame.
		if (iconDone && !downloadStarted) {
			Download();
			downloadStarted = true;
			return;
		}


		if (retryDownload) {
			retryDelay -= Time.deltaTime;
			if (retryDelay <= 0f) {
				retryDownload = false;
				Download();
				return;
			}
		}
	
		if (download != null && downloading) {
			float p = download.TotalProgress();
			// The download's TotalProgress value is multiplied by 100 before it is assigned to the
			// slider.
			progressBar.value = p * 100.0f;
			if (labelRefresh > 0f)  {
				labelRefresh -= Time.deltaTime;
				if (labelRefresh <= 0.0f) {
					// After reaching zero, the counter restarts at 0.1 seconds.
					labelRefresh = 0.1f;
				}
			}
		}
		if (doneShowAd && downloadSuccess) {
			if (!hasload) {
				// Frames longer than 0.1 seconds do not count down, so a hitch cannot skip the
				// delay. At 60 fps the 0.5 second delay takes about 30 frames.
				if(loadDelay > 0f && Time.deltaTime < 0.1f)
				{			
					loadDelay -= Time.deltaTime;
				}	
				
				if (loadDelay <= 0.0f) {				
					DoLoadLevel ();
				}
			}
		}
		
		if(hasload && loadsuccess)
		{
			if (!playRequested) {
				// The same long-frame rule applies here: at 60 fps the non-VIP 7 second wait is
				// about 420 frames.
				if (requestDelay > 0f && Time.deltaTime < 0.1f) {
					requestDelay -= Time.deltaTime;
				}
				if (requestDelay <= 0f) {
					RequestPlay ();
				}
			}
		}


		if (!started && doneShowAd && readyToPlay) {
			if (startDelay > 0f) {
				status.text = Locale.Strings.loadingScreen_starting;
				startDelay -= Time.deltaTime;
				if (startDelay < 0f) {
					// Clamping to exactly 0 lets the equality check below fire on the frame the
					// countdown crosses zero.
					startDelay = 0f;
				}
			}
			if (startDelay == 0f) {
				GoPlay ();
				// Set after GoPlay so DoPlay runs only once.
				started = true;
			}
		}
	}
}
