/*
 * Plays a video ad creative, optionally followed by an image banner, and drives its on-screen
 * controls and event logging frame by frame. OnPlay applies creative metadata overrides, creates
 * the video surface and starts loading, and the first-frame callback then sets the duration and
 * raises IsVideoStart. OnUpdate runs each frame: while on the video it builds and refreshes the
 * skip, progress, mute and link controls. When the countdown runs out or the user skips, it either
 * ends the ad or switches to the banner state. Countdowns only advance after IsPlayed, and
 * CheckAdTime logs each progress quartile once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ZendaToVideoPlayer : ZendaToPlayer
{
	/// <summary>
	/// Event names passed to LogEvent; several are also joined with a suffix such as elapsed
	/// seconds or a quartile, e.g. Skip + "_" + 7 gives "Skip_7".
	/// </summary>
	public enum ZendaToVideoEvent {
		Show,
		Show_Incentivised,
		Close,
		Close_VideoSkip,
		Close_VideoBanner,
		Close_VideoBannerAuto,
		Close_VideoAuto,
		Close_VideoLinkClick,
		Close_VideoBannerLinkClick,
		Skip,
		Click,
		Click_VideoLink,
		Click_VideoBannerLink,
		Click_Unique,
		Click_VideoLink_Unique,
		Click_VideoBannerLink_Unique,
		ShowVideoBanner,
		TapVideo,
		Mute,
		Unmute,
		Pause,
		Pause_Unique,
		Resume,
		Resume_Unique
	};
	GUITexture displaySurface;
	Texture2D videoTexture;

	float VideoTimeDuration;
	float VideoTimeDurationLeft;

	/// <summary>
	/// Seconds until the skip control becomes active; the vidskip metadata may override it, and it
	/// only counts down while IsPlayed and on the video.
	/// </summary>
	float VideoSkipTimeLeft = 5;	//skip after 5s
	/// <summary>
	/// The banner close button appears when this reaches zero; the imgskip metadata may override
	/// it.
	/// </summary>
	float BannerSkipTimeLeft = 1;	//skip after 1s
	/// <summary>
	/// Only counted down and checked when the autoclose metadata has set IsBannerAutoClose.
	/// </summary>
	float BannerCloseTimeLeft;
	/// <summary>
	/// The banner click area is created once this reaches zero.
	/// </summary>
	float BannerClickCountdown = 0.5f; //click after 0.5s
	
	/// <summary>
	/// Seconds since play began, summed from frame deltas in CheckAdTime; it feeds the quartile
	/// percentage and the rounded elapsed time in skip and pause events.
	/// </summary>
	float TimeCountAfterAdShown;

	bool IsBannerAutoClose;

	int VideoTimeShow;
	/// <summary>
	/// The player starts on the video; SwitchToBanner clears this and sets IsOnBanner, so the two
	/// are never both true.
	/// </summary>
	bool IsOnVideo = true;
	bool IsVideoStart;
	bool IsTapScreen;
	bool IsOnBanner;

	bool HasBanner;
	bool IsIncent;
	bool IsMute;
	bool MuteSoundOnce;
	bool UnmuteSoundOnce;

	bool IsVideoHideURL;

	MediaPlayerCtrl player;
	ZendaToPlayerUIComponent linkText;
	ZendaToPlayerUIComponent progressText;
	ZendaToPlayerUIComponent skipText;
	ZendaToPlayerUIComponent muteButton;
	ZendaToPlayerUIComponent unmuteButton;
	ZendaToImageScreen BannerScreen;

	/// <summary>
	/// Quartile buckets already reported by GetTimePercentageAt, so each of 0, 25, 50, 75 and 100
	/// is logged at most once.
	/// </summary>
	List<int> logShownAt = new List<int>();
	/// <summary>
	/// Once-only flags that keep a layout step, a callback assignment or a unique event from
	/// repeating on later frames.
	/// </summary>
	bool isProgressStartOnce;
	bool addSkipEventOnce;
	bool checkHideOnce;
	bool IsVideoLinkClicked;
	bool IsImageLinkClicked;
	bool isPauseOnce;
	bool isResumeOnce;

	/// <summary>
	/// Default UI strings; OnPlay replaces any that the creative metadata supplies.
	/// </summary>
	string SeeMoreText = "See More";
	string SkipInText = "You can skip this video in ";
	string EndInText = "This video ends in ";
	string SecondsText = " seconds.";
	string SkipNowText = "Skip video";

	protected override void OnPlay()
	{
		// The second content counts as the post-video banner only when its lower-cased extension
		// is one of the listed image formats.
		if (Session.AdCreative.Contents.Count > 1 && Session.AdCreative.Contents[1].metaData != null) 
		{
			string format = Session.AdCreative.Contents[1].FileExtension.ToLower(); //.jpg, .gif, ...
			if (!string.IsNullOrEmpty(format)) 
			{
				if (string.Equals(format, ".jpg") || string.Equals(format, ".jpeg") || string.Equals(format, ".png") || string.Equals(format, ".gif") || string.Equals(format, ".bmp")) 
				{
					HasBanner = true;
				}
			}
		}

		// Non-skippable videos are incentivised: no skip control is created, and reaching 100
		// percent marks the session as an incentive success.
		IsIncent = Session.AdCreative.ServerTargeting.VideoBehaviour == ZendaToVideoBehaviour.NonSkippable;

		// Numbers are parsed with the invariant culture, so a value like 2.5 reads the same under
		// every device locale; a malformed value throws here.
		if (CreativeMeta.ContainsKey("vidskip")) {
			VideoSkipTimeLeft = float.Parse(CreativeMeta["vidskip"], System.Globalization.CultureInfo.InvariantCulture);
		} 
		if (CreativeMeta.ContainsKey("seemore_text")) {
			SeeMoreText = CreativeMeta["seemore_text"];
		}
		if (CreativeMeta.ContainsKey("skipin_text")) {
			SkipInText = CreativeMeta["skipin_text"];
		}
		if (CreativeMeta.ContainsKey("endin_text")) {
			EndInText = CreativeMeta["endin_text"];
		}
		if (CreativeMeta.ContainsKey("second_text")) {
			SecondsText = CreativeMeta["second_text"];
		}
		if (CreativeMeta.ContainsKey("skip_text")) {
			SkipNowText = CreativeMeta["skip_text"];
		}

		// Banner timing and the URL hiding option are read only when a banner exists.
		if (HasBanner) {
			if (CreativeMeta.ContainsKey("imgskip")) {
				BannerSkipTimeLeft = float.Parse(CreativeMeta["imgskip"], System.Globalization.CultureInfo.InvariantCulture);
			}

			if (CreativeMeta.ContainsKey("autoclose")) {
				BannerCloseTimeLeft = float.Parse(CreativeMeta["autoclose"], System.Globalization.CultureInfo.InvariantCulture);
				IsBannerAutoClose = true;
			} 

			if (CreativeMeta.ContainsKey("vid_hideurl")) {
				IsVideoHideURL = bool.Parse(CreativeMeta["vid_hideurl"]);
			}
		}

		// A child object carries the GUITexture display surface, a renderer with a copy of the
		// zendato_mat material, and the media player, which targets that same object.
		GameObject go = new GameObject("Video");
		go.transform.SetParent(gameObject.transform);
		displaySurface = go.AddComponent<GUITexture>();
		MeshRenderer mr = go.AddComponent<MeshRenderer>();
		mr.material = new Material(Resources.Load<Material>("zendato_mat"));

		player = go.AddComponent<MediaPlayerCtrl>();
		player.m_TargetMaterial = new GameObject[] { go };
		// The player's duration is divided by 1000 and used from here on as the video length in
		// seconds; IsVideoStart holds back progress tracking until this runs.
		player.OnVideoFirstFrameReady += () => {
			videoTexture = player.GetVideoTexture();
			VideoTimeDuration = player.GetDuration()/1000;
			VideoTimeDurationLeft = VideoTimeDuration;
			VideoTimeShow = (int)VideoSkipTimeLeft;
			IsVideoStart = true;
		};
		// Content 0 is the video; content 1 is the optional banner used by SwitchToBanner.
		player.Load(Session.AdCreative.Contents[0].AbsoluteCacheUri);
	}

	/// <summary>
	/// Each readiness check needs IsPlayed and a countdown at or below zero; auto close also needs
	/// the autoclose option.
	/// </summary>
	public bool IsSkipVideoReady()
	{
		return IsPlayed && VideoSkipTimeLeft <= 0;
	}

	public bool IsSkipBannerReady()
	{
		return IsPlayed && BannerSkipTimeLeft <= 0;
	}

	public bool IsClickBannerReady()
	{
		return IsPlayed && BannerClickCountdown <= 0;
	}

	public bool IsAutoCloseBannerReady()
	{
		return IsBannerAutoClose && IsPlayed && BannerCloseTimeLeft <= 0;
	}

	/// <summary>
	/// The first call only creates the progress label, hidden at once for incentivised ads; later
	/// calls update it once the first frame is ready.
	/// </summary>
	private void VideoCheckProgressing() {
		if (progressText == null) 
		{
			progressText = ZendaToPlayerHelper.AddLabelButton(gameObject.transform, 1, new Vector2(0.05f, 0.05f), new Vector2(0.5075f, -0.515f), new Vector2(-1, 1), "Progress", () => {
			}, TextAnchor.LowerRight); 
			uiComponents.Add(progressText);

			if (IsIncent) {
				progressText.Hide(false);
			}
		} 
		else if (player != null && IsVideoStart) 
		{
			if (VideoTimeDurationLeft>0 && IsOnVideo) {

				// The texture is fitted to the screen on the first counting frame, when its size
				// is known.
				if (!isProgressStartOnce) {
					isProgressStartOnce = true;
					ResizeVideoTexture();
				}

				// Math.Ceiling shows whole seconds rounded up, so 4.2 seconds left reads as 5.
				progressText.SetText(EndInText + Math.Ceiling(VideoTimeDurationLeft) + SecondsText );

				VideoTimeDurationLeft -= Time.deltaTime;
			} else if (! HasBanner) {
				LogEvent(ZendaToVideoEvent.Close, ZendaToVideoEvent.Close_VideoAuto);

				End();
			} else {
				LogEvent(ZendaToVideoEvent.ShowVideoBanner);

				SwitchToBanner();
			}

		}
	}

	/// <summary>
	/// Letterboxes the video by computing the unused space along one axis and setting a centred
	/// pixel inset. For a 1920x1080 texture on a 1080x1920 screen, the scaled height 1080/1920*1080
	/// = 607.5 is below 1920, so the vertical margin is 1312.5 and the inset becomes (540, 1616.25,
	/// 0, -1312.5).
	/// </summary>
	private void ResizeVideoTexture()
	{
		float horizontalSpace = Screen.width;
		float verticalSpace = Screen.height;

		float TextureWidth = (float)videoTexture.width;
		float TextureHeight = (float)videoTexture.height;

		if ( (TextureHeight / TextureWidth * horizontalSpace) < verticalSpace) { //vertical space is available, too much horizontal space
			verticalSpace -= TextureHeight / TextureWidth * horizontalSpace;
			horizontalSpace = 0.0f;
		} else { //horizontal space is available, too much vertical space
			horizontalSpace -= TextureWidth / TextureHeight * verticalSpace;
			verticalSpace = 0.0f;
		}
		displaySurface.pixelInset = new Rect(Screen.width / 2 + horizontalSpace / 2.0f,
			Screen.height / 2 + verticalSpace / 2.0f,
			0 - horizontalSpace,
			0 - verticalSpace);
	}
	
	/// <summary>
	/// Creates both buttons once. muteButton is the one shown while muted and tapping it restores
	/// sound; unmuteButton is shown while sound plays and tapping it mutes.
	/// </summary>
	private void VideoCheckMute () {
		if (muteButton == null) {
			muteButton = ZendaToPlayerHelper.AddTextureButton(gameObject.gameObject.transform, 1, new Vector2(0.06f, 0.06f), new Vector2(-0.5f, -0.5f), new Vector2(1, 1), "zendato_mute", () => {
				UnMute();
			}, null);
			muteButton.Hide(false);
			uiComponents.Add(muteButton);
		}

		if (unmuteButton == null) {
			unmuteButton = ZendaToPlayerHelper.AddTextureButton(gameObject.gameObject.transform, 1, new Vector2(0.06f, 0.06f), new Vector2(-0.5f, -0.5f), new Vector2(1, 1), "zendato_unmute", () => {
				Mute();
			}, null);
			if (IsIncent) {
				unmuteButton.Hide(false);
			}
			uiComponents.Add(unmuteButton);
		}
	}

	/// <summary>
	/// The See More link is built once, only when an external URL exists and vid_hideurl has not
	/// hidden it.
	/// </summary>
	private void VideoCheckURL () {
		if (!IsVideoHideURL) {
			if (!string.IsNullOrEmpty(ExternalURL) && linkText == null) 
			{
				linkText = ZendaToPlayerHelper.AddLabelIconButton(gameObject.transform, 1, new Vector2(0.05f, 0.05f), new Vector2(0.495f, 0.495f), new Vector2(-1, -1), SeeMoreText, () => {
					// The first click also logs the unique click events; later clicks log only the
					// plain ones.
					if (! IsVideoLinkClicked) {
						IsVideoLinkClicked = true;
						LogEvent(ZendaToVideoEvent.Click, ZendaToVideoEvent.Click_VideoLink, ZendaToVideoEvent.Click_VideoLink_Unique, ZendaToVideoEvent.Click_Unique);
					} else {
						LogEvent(ZendaToVideoEvent.Click, ZendaToVideoEvent.Click_VideoLink);
					}
						
					Application.OpenURL(ExternalURL);
				}, TextAnchor.MiddleRight, FontStyle.Normal, "zendato_external");
				linkText.Hide(false);
				uiComponents.Add(linkText);
			}
		}
	}

	/// <summary>
	/// Skippable videos only: shows a countdown until the skip time passes, then the skip text, and
	/// attaches SkipVideo to the label just once.
	/// </summary>
	private void VideoCheckSkip()
	{
		if (! IsIncent) {
			if (skipText == null) {
				skipText = ZendaToPlayerHelper.AddLabelButton(gameObject.transform, 1, new Vector2(0.05f, 0.05f), new Vector2(- 0.5075f, 0.515f), new Vector2(1, -1), "Skip", () => {
				}, TextAnchor.UpperLeft); 
				uiComponents.Add(skipText);
			} else if (! IsSkipVideoReady()) {
				skipText.SetText(SkipInText + Math.Ceiling(VideoSkipTimeLeft) + SecondsText);
			} else {
				skipText.SetText(SkipNowText);
				if (! addSkipEventOnce) {
					addSkipEventOnce = true;
					skipText.callback = () => {
						SkipVideo();
					};
				}
			}
		}
	}

	void SkipVideo()
	{
		// Elapsed seconds are rounded for the event suffix, e.g. 7.6 gives Skip_8.
		double elapsedTime = Math.Round(TimeCountAfterAdShown);

		if (! HasBanner) {
			LogEvent(ZendaToVideoEvent.Close_VideoSkip, ZendaToVideoEvent.Close, ZendaToVideoEvent.Skip, ZendaToVideoEvent.Skip + "_" + elapsedTime);
			End();
		} else {
			LogEvent(ZendaToVideoEvent.ShowVideoBanner, ZendaToVideoEvent.Skip, ZendaToVideoEvent.Skip + "_" + elapsedTime);
			SwitchToBanner();
		}
	}

	/// <summary>
	/// Before the skip time passes the controls stay visible; afterwards auto hide is on and each
	/// control's hide timer is set to one second, once. Incentivised ads auto hide from the start.
	/// </summary>
	private void VideoCheckAutoHide () 
	{
		if (! IsIncent) {
			if (! IsSkipVideoReady ()) {
				SetAutoHide (false);
			} else {
				SetAutoHide (true);
				if (! checkHideOnce) {
					checkHideOnce = true;
					if (linkText != null) {
						linkText.HideTimeLeft = 1;
					}
					muteButton.HideTimeLeft = 1;
					unmuteButton.HideTimeLeft = 1;
					progressText.HideTimeLeft = 1;
					skipText.HideTimeLeft = 1;
				}
			}
		} else {
			SetAutoHide (true);
		}
	}

	protected void SetAutoHide (bool hide)
	{
		if (linkText != null) {
			linkText.AutoHide = hide;
		}
		muteButton.AutoHide = hide;
		unmuteButton.AutoHide = hide;
		progressText.AutoHide = hide;
		if (skipText != null) {
			skipText.AutoHide = hide;
		}
	}

	protected void Mute ()
	{
		if (! IsMute) {
			if (player != null) {
				player.SetVolume (0);
				IsMute = true;
				unmuteButton.Hide(false);
				muteButton.Show(false);
				if (! MuteSoundOnce) {
					MuteSoundOnce = true;
					LogEvent(ZendaToVideoEvent.Mute);
				}
			}
		}
	}

	protected void UnMute ()
	{
		if (IsMute) {
			if (player != null) {
				player.SetVolume (1);
				IsMute = false;
				unmuteButton.Show(false);
				muteButton.Hide(false);
				if (! UnmuteSoundOnce) {
					UnmuteSoundOnce = true;
					LogEvent(ZendaToVideoEvent.Unmute);
				}
			}
		}
	}

	/// <summary>
	/// Adds frame time only once the duration is known and until one second past it. For a 20
	/// second video at 10.4 seconds the percentage is 52, which falls in the 50 bucket.
	/// </summary>
	protected void CheckAdTime () {
		if (TimeCountAfterAdShown <= VideoTimeDuration+1 && VideoTimeDuration>0) {
			TimeCountAfterAdShown += Time.deltaTime;
			var percentageElapsed = (int) ((TimeCountAfterAdShown / VideoTimeDuration) * 100);
			int currentShow;
			if (GetTimePercentageAt(percentageElapsed, out currentShow)) {
				// The 0 bucket stands for the show event itself; only a full watch of an
				// incentivised ad sets the incentive success flag.
				if (currentShow == 0) {
					if (! IsIncent) {
						LogEvent(ZendaToVideoEvent.Show, ZendaToVideoEvent.Show + "_" + currentShow);
					} else {
						LogEvent(ZendaToVideoEvent.Show, ZendaToVideoEvent.Show_Incentivised, ZendaToVideoEvent.Show + "_" + currentShow);
					}
				} else {
					LogEvent(ZendaToVideoEvent.Show + "_" + currentShow);
					if (currentShow == 100 && IsIncent) {
						Session.IsIncentSuccess = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a percentage to its bucket (below 25 gives 0, 25 to 49 gives 25, 100 and above gives
	/// 100) and returns true only the first time that bucket is seen. Buckets are not back-filled:
	/// jumping from 20 to 60 logs 50 but never 25.
	/// </summary>
	protected bool GetTimePercentageAt(int percentage, out int currentShow) {
		bool matchPercentage = false;
		currentShow = 0;
		if (percentage >= 25 && percentage < 50) {
			currentShow = 25;
		} else if (percentage >= 50 && percentage < 75) {
			currentShow = 50;
		} else if (percentage >= 75 && percentage < 100) {
			currentShow = 75;
		} else if (percentage >= 100) {
			currentShow = 100;
		}

		if (!logShownAt.Contains(currentShow))
		{
			logShownAt.Add(currentShow);
			matchPercentage = true;
		}

		return matchPercentage;
	}

	/// <summary>
	/// The video branch refreshes the controls and the banner branch reveals the close and click
	/// controls and checks auto close; countdowns run afterwards, so readiness is tested on the
	/// previous frame's values.
	/// </summary>
	protected override void OnUpdate ()
	{
		//checking if Image texture was loaded or buzz
		if (IsOnVideo) {
			// The video texture is attached once the first-frame callback has supplied it.
			if (displaySurface.texture == null && videoTexture != null)
			{
				displaySurface.texture = videoTexture;
			}

			if (IsVideoStart) {
				VideoTimeShow = (int) VideoSkipTimeLeft;
			} 

			VideoCheckSkip();
			VideoCheckProgressing(); //Calculate the video time and show banner
			VideoCheckMute();

			VideoCheckURL();

			VideoCheckAutoHide();
			VideoTapScreenCheck();

		} else if (IsOnBanner) { // Banner state
			if (IsSkipBannerReady()) 
			{
				BannerScreen.closeButton.Show(false);
			}
			if (IsAutoCloseBannerReady())
			{
				LogEvent(ZendaToVideoEvent.Close, ZendaToVideoEvent.Close_VideoBannerAuto);
				End();
			}
			if (IsClickBannerReady() && clickArea == null) 
			{
				clickArea = ZendaToPlayerHelper.SetClickAreaImage(gameObject.transform);
			}
		}

		// Timers only run after IsPlayed is set, and which countdowns advance depends on the
		// current state.
		if (IsPlayed)
		{
			if (IsOnVideo) 
			{
				VideoSkipTimeLeft -= Time.deltaTime;
			} else if (IsOnBanner) 
			{
				BannerSkipTimeLeft -= Time.deltaTime;
				BannerClickCountdown -= Time.deltaTime;
				if (IsBannerAutoClose) 
				{
					BannerCloseTimeLeft -= Time.deltaTime;
				}
			} 
			CheckAdTime();
		}
	}

	/// <summary>
	/// A release of the primary mouse button reveals the controls again, choosing the button that
	/// matches the mute state, and logs TapVideo only on the first tap.
	/// </summary>
	protected void VideoTapScreenCheck ()
	{
		if (Input.GetMouseButtonUp(0)) {
			if (displaySurface != null) {
				if (! IsTapScreen) {
					LogEvent(ZendaToVideoEvent.TapVideo);
					IsTapScreen = true;
				}
				if (! IsMute) {
					unmuteButton.Show(false);
				} else {
					muteButton.Show(false);
				}
				progressText.Show(false);
				if (skipText != null) {
					skipText.Show(false);
				}
				if (linkText != null) {
					linkText.Show(false);
				}
			}
		}
	}

	/// <summary>
	/// Tears down the video and its controls before showing content 1 as an image banner whose
	/// close callback ends the ad.
	/// </summary>
	protected void SwitchToBanner() {
		DestroyVideo();
		IsOnVideo = false;
		IsOnBanner = true;
		BannerScreen = ZendaToPlayerHelper.ShowImageAds(gameObject.transform, Session.AdCreative.Contents[1], () => {
			LogEvent(ZendaToVideoEvent.Close, ZendaToVideoEvent.Close_VideoBanner);
			End();
		}, ref uiComponents);
	}

	/// <summary>
	/// Opens the banner's link; the first click logs unique click events and later ones only the
	/// plain ones.
	/// </summary>
	protected override void OnImageAreaClicked(string url){
		if (! IsImageLinkClicked) {
			IsImageLinkClicked = true;
			if (IsVideoLinkClicked) {
				LogEvent(ZendaToVideoEvent.Close, ZendaToVideoEvent.Click, ZendaToVideoEvent.Click_VideoBannerLink, ZendaToVideoEvent.Click_VideoBannerLink_Unique);
			} else {
				LogEvent(ZendaToVideoEvent.Click, ZendaToVideoEvent.Click_VideoBannerLink, ZendaToVideoEvent.Click_Unique, ZendaToVideoEvent.Click_VideoBannerLink_Unique);
			}
		} else {
			LogEvent(ZendaToVideoEvent.Click, ZendaToVideoEvent.Click_VideoBannerLink);
		}
		Application.OpenURL (url);
	}

	/// <summary>
	/// The player and renderer share the display surface's object, so destroying it removes them
	/// too, and the references are cleared so later frames skip them.
	/// </summary>
	protected void DestroyVideo ()
	{
		if (displaySurface != null) {	
			Destroy (displaySurface.gameObject);
			displaySurface = null;
			videoTexture = null;
			player = null;
		}

		DestroyUIComponent(linkText);
		DestroyUIComponent(progressText);
		DestroyUIComponent(skipText);
		DestroyUIComponent(muteButton);
		DestroyUIComponent(unmuteButton);
	}

	protected void DestroyBanner ()
	{
		if(BannerScreen != null){
			if (BannerScreen.displaySurface != null) {
				Destroy (BannerScreen.displaySurface);
				BannerScreen.loadedImage = null;
			}
			DestroyUIComponent(BannerScreen.closeButton);
		}
	}

	/// <summary>
	/// Cleans up both the video and the banner whichever state the ad was in, then defers to the
	/// base class.
	/// </summary>
	protected override void OnDestroy ()
	{
		DestroyVideo ();
		DestroyBanner ();
		base.OnDestroy ();

	}

	/// <summary>
	/// Unity calls this on pause and resume; the first of each logs extra unique events, and every
	/// event carries the rounded elapsed seconds.
	/// </summary>
	void OnApplicationPause (bool pauseStatus)
	{
		if(pauseStatus){
			double elapsedTime = Math.Round(TimeCountAfterAdShown);
			if(!isPauseOnce){
				isPauseOnce = true;
				LogEvent (ZendaToVideoEvent.Pause, ZendaToVideoEvent.Pause_Unique, ZendaToVideoEvent.Pause + "_" + elapsedTime, ZendaToVideoEvent.Pause + "_" + elapsedTime + "_Unique");
			}else{
				LogEvent (ZendaToVideoEvent.Pause, ZendaToVideoEvent.Pause + "_" + elapsedTime);
			}
		}else if(!pauseStatus){
			double elapsedTime = Math.Round(TimeCountAfterAdShown);
			if(!isResumeOnce){
				isResumeOnce = true;
				LogEvent (ZendaToVideoEvent.Resume, ZendaToVideoEvent.Resume_Unique, ZendaToVideoEvent.Resume + "_" + elapsedTime, ZendaToVideoEvent.Resume + "_" + elapsedTime + "_Unique");
			}else{
				LogEvent (ZendaToVideoEvent.Resume, ZendaToVideoEvent.Resume + "_" + elapsedTime);
			}
		}
	}
}
