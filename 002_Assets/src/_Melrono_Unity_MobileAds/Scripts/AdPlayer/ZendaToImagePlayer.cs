/*
 * Drives an image ad on top of ZendaToPlayer: OnPlay reads the optional imgskip and autoclose
 * seconds from the creative's metadata and builds the image screen, and OnUpdate counts down
 * per-frame timers once playback has started. The close button, click area and auto-close all
 * follow from those timers. Closing, clicks, and app pause or resume are reported through
 * LogEvent, with Unique variants sent only the first time. OnDestroy tears down the image surface
 * and close button before the base cleanup.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ZendaToImagePlayer : ZendaToPlayer
{
	//===============0-1-2-3-4-5-6-7-8-9-10-11-12-13
	public enum ZendaToImageEvent
	{
		Show,
		ShowImage,
		Close,
		Close_Image,
		Close_ImageAuto,
		Close_ImageLinkClick,
		Click,
		Click_ImageLink,
		Click_Unique,
		Click_ImageLink_Unique,
		Pause,
		Pause_Unique,
		Resume,
		Resume_Unique
	}

	private ZendaToImageScreen ImageScreen;

	/// <summary>
	/// Countdowns in seconds, decreased only while IsPlayed: the close button may appear after 1 s
	/// unless imgskip overrides it, and the click area after 0.5 s.
	/// </summary>
	private float CloseTimeLeft;
	private float SkipTimeLeft = 1;
	private float ImageClickCountdown = 0.5f;
	private float TimeCountAfterAdShown = 0f;

	private bool IsAutoClose = false;
	private bool IsImageLinkClicked = false;

	private bool isPauseOnce = false;
	private bool isResumeOnce = false;

	protected override void OnPlay()
	{
		if(Session.AdCreative.Contents[0].metaData!=null)
		{
			LogEvent(ZendaToImageEvent.ShowImage, ZendaToImageEvent.Show);
		}

		// Check whether we have to wait the skip period
		if(CreativeMeta.ContainsKey("imgskip")) {
			// Parsed with the invariant culture so "2.5" means 2.5 seconds whatever the device
			// locale; a non-numeric value makes float.Parse throw.
			SkipTimeLeft = float.Parse(CreativeMeta["imgskip"], System.Globalization.CultureInfo.InvariantCulture);
		}
		// Check whether the ad is supposed to be auto-closed
		if(CreativeMeta.ContainsKey("autoclose")) {
			CloseTimeLeft = float.Parse(CreativeMeta["autoclose"], System.Globalization.CultureInfo.InvariantCulture);
			IsAutoClose = true;
		}

		ImageScreen = ZendaToPlayerHelper.ShowImageAds(gameObject.transform, Session.AdCreative.Contents[0], () =>
			{
				LogEvent(new object[] {ZendaToImageEvent.Close, ZendaToImageEvent.Close_Image});
				End();
			}, ref uiComponents);
	}

	public bool IsSkipReady()
	{
		return (IsPlayed && SkipTimeLeft <= 0);
	}

	public bool IsClickImageReady()
	{
		return (IsPlayed && ImageClickCountdown <=0);
	}

	public bool IsAutoCloseReady()
	{
		return (IsAutoClose && IsPlayed && CloseTimeLeft <= 0);
	}

	protected override void OnImageAreaClicked(string url)
	{
		// The first click also logs the Unique events; later clicks log only Click and
		// Click_ImageLink, and every click opens the url.
		if(!IsImageLinkClicked)
		{
			IsImageLinkClicked = true;
			LogEvent(ZendaToImageEvent.Click, ZendaToImageEvent.Click_ImageLink, ZendaToImageEvent.Click_ImageLink_Unique, ZendaToImageEvent.Click_Unique);
		}
		else
		{
			LogEvent(ZendaToImageEvent.Click, ZendaToImageEvent.Click_ImageLink);
		}
		Application.OpenURL(url);

	}

	protected override void OnUpdate()
	{
		if (IsPlayed)
		{
			SkipTimeLeft -= Time.deltaTime;
			ImageClickCountdown -= Time.deltaTime;
			TimeCountAfterAdShown += Time.deltaTime;

		
			if (IsAutoClose)
			{
				CloseTimeLeft -= Time.deltaTime;
			}

		}
		

		// Allow the skip button to appear when the skip period has ended
		if(IsSkipReady()) {
			ImageScreen.closeButton.Show(false);
		}

		// The click area is created once; the null check stops a new one being added every frame
		// after the 0.5 s delay.
		if(IsClickImageReady() && clickArea==null)
		{
			clickArea = ZendaToPlayerHelper.SetClickAreaImage(gameObject.transform);
		}

		// Make the ad close if the close time is here!
		if(IsAutoCloseReady()) {
			LogEvent(new object[] {ZendaToImageEvent.Close, ZendaToImageEvent.Close_ImageAuto});
			End();
		}
	}

	protected void DestroyImage()
	{
		if (ImageScreen!=null)
		{

			if(ImageScreen.displaySurface!=null)
			{
				Destroy(ImageScreen.displaySurface);
				ImageScreen.loadedImage = null;
			}

			DestroyUIComponent(ImageScreen.closeButton);

		}

	}

	protected override void OnDestroy()
	{
		DestroyImage();
		base.OnDestroy();
	}

	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus)
		{
			// Seconds since the ad was shown, rounded to a whole number and appended to the event
			// name: pausing at 12.4 s logs Pause_12, and the first pause also logs
			// Pause_12_Unique. Math.Round rounds halves to even, so 2.5 becomes 2.
			double TimeLog = System.Math.Round(TimeCountAfterAdShown);


			if (!isPauseOnce)
			{
				isPauseOnce = true;
				LogEvent(new object[] {ZendaToImageEvent.Pause, ZendaToImageEvent.Pause_Unique, ZendaToImageEvent.Pause + "_"+TimeLog, ZendaToImageEvent.Pause + "_"+TimeLog + "_Unique"});
			}
			else
			{
				LogEvent(new object[] {ZendaToImageEvent.Pause,ZendaToImageEvent.Pause + "_"+TimeLog});
			}
		}
		else if (!pauseStatus)
		{
			double TimeLog = System.Math.Round(TimeCountAfterAdShown);

			if (!isResumeOnce)
			{
				isResumeOnce = true;
				LogEvent(new object[] {ZendaToImageEvent.Resume, ZendaToImageEvent.Resume_Unique, ZendaToImageEvent.Resume + "_"+TimeLog, ZendaToImageEvent.Resume + "_"+TimeLog + "_Unique"});
			}
			else
			{
				LogEvent(new object[] {ZendaToImageEvent.Resume,ZendaToImageEvent.Resume + "_"+TimeLog});
			}
		}

	}

}
