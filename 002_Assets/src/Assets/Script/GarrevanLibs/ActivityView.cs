/*
 * Shows and hides a single Android progress dialog through Prime31's EtceteraAndroid. isShowing
 * makes a repeated Show or Hide do nothing while the dialog is already in that state.
 */
using UnityEngine;

using Prime31;

public static class ActivityView
{
	public static bool isShowing = false;
	public static string recentLabel = null;

	public static void Show(string label = null)
	{
		// A Show while the dialog is up keeps the old label.
		if(!isShowing){
			if (string.IsNullOrEmpty (label)) {
				label = "Loading...";
			}
			
			EtceteraAndroid.showProgressDialog("Please Wait", label);

			recentLabel = label;
			isShowing = true;
		}
	}
	
	public static void Hide()
	{
		if (isShowing) {
			EtceteraAndroid.hideProgressDialog ();

			recentLabel = null;
			isShowing = false;
		}
	}
}
