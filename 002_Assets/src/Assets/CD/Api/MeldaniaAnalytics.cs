using UnityEngine;

// Stand-in for the maker's analytics service (the service cannot be had here): who plays (set at launch and on account
// changes) and what they do, each event and screen written to the log.
public static class MeldaniaAnalytics
{
	public static string UserId { get; private set; }
	public static string Gender { get; private set; }
	public static string FacebookId { get; private set; }

	public static void SetUserId(string userId)
	{
		UserId = userId;
	}

	public static void SetUserGender(string gender)
	{
		Gender = gender;
	}

	public static void SetUserFacebookId(string facebookId)
	{
		FacebookId = facebookId;
	}

	public static void RecordEvent(MeldaniaAnalyticsEvent analyticsEvent)
	{
		Debug.Log("Analytics event (" + UserId + ") : " + analyticsEvent);
	}

	public static void RecordEvent(string category, string action)
	{
		Debug.Log("Analytics event (" + UserId + ") : " + category + " / " + action);
	}

	public static void RecordScreen(MeldaniaAnalyticsScreen screen)
	{
		Debug.Log("Analytics screen (" + UserId + ") : " + screen);
	}
}
