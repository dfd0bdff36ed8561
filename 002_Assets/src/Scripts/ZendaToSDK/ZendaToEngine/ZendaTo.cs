/*
 * Public entry points for the ad SDK, plus its server settings and show options. IsReady and Show
 * both fall back to a fresh default option and add the placement id to its targeting if missing,
 * so an option passed in by a caller is changed by these calls. Show then takes a ready cached
 * creative when one matches the option, or otherwise creates a session that requests an ad.
 */
using UnityEngine;

public static class ZendaTo 
{
	public static void Init(string appId, ZendaToGender gender = ZendaToGender.Unknown, int minAge = 0, int maxAge = 0, string region = "") 
	{
		ZendaToEngine.Init(appId, gender, minAge, maxAge, region);
	}
	
	public static bool IsReady (string placementId = null, ZendaToShowOption option = null) 
	{
		option = option ?? ZendaToShowOption.Default;
		if (! string.IsNullOrEmpty(placementId) && ! option.ClientTargeting.PlacementIds.Contains(placementId)) {
			option.ClientTargeting.PlacementIds.Add(placementId);
		}
		return ZendaToEngine.Instance.Scanner.HasReadyCreative(option);
	}
	
	public static ZendaToSession Show (string placementId = null, ZendaToShowOption option = null) 
	{
		option = option ?? ZendaToShowOption.Default;
		
		if (! string.IsNullOrEmpty(placementId) && ! option.ClientTargeting.PlacementIds.Contains(placementId)) {
			option.ClientTargeting.PlacementIds.Add(placementId);
		}

		ZendaToCreative selectedAdCreative = ZendaToEngine.Instance.Scanner.PullReadyCreative(option);
		if (selectedAdCreative != null) {
			return ZendaToEngine.Instance.CreateSessionWithCachedCreative(selectedAdCreative, option);
		} else {
			return ZendaToEngine.Instance.CreateSessionToRequestAd(option);
		}
	}

	/// <summary>
	/// With no engine instance the back button counts as enabled.
	/// </summary>
	public static bool IsEnableBackbutton() {
		if (ZendaToEngine.Instance != null) {
			return ZendaToEngine.Instance.IsEnableBackbutton ();
		}
		return true;
	}
}

public static class ZendaToConfig
{
	public static bool UsingSandbox;
	public static string GoogleAnalaticsTrackingId;

	const string SandboxUrl = "http://sandbox.example/api/v1/";
	const string ProductionUrl = "http://production.example/api/v1/";

	internal const string RequestAPI = "requests";
	internal const string EventAPI = "events";

	/// <summary>
	/// Picked on every read, so changing UsingSandbox changes the next result.
	/// </summary>
	internal static string ServerUrl {
		get {
			return UsingSandbox ? SandboxUrl : ProductionUrl;
		}
	}
	
	public static bool LogEnabled = false; //disable for generic logs
}

public class ZendaToShowOption
{
	public ZendaToTargeting ClientTargeting { get; private set; }
	/// <summary>
	/// Each read builds a new instance, so placement ids added by IsReady or Show never carry over
	/// to another call.
	/// </summary>
	public static ZendaToShowOption Default 
	{
		get 
		{
			return new ZendaToShowOption();
		}
	}

	public System.Action<bool> OnEndedEvent;
	public System.Action OnFailedEvent;

	public ZendaToShowOption() 
	{
		ClientTargeting = new ZendaToTargeting();
	}
}
