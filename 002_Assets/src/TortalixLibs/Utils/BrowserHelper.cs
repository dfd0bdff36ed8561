using UnityEngine;


public static class BrowserHelper {

    public static void OpenURL(string url) {
		// Null or empty URLs are ignored.
		if(string.IsNullOrEmpty(url))
            return;

		Application.OpenURL(url);
	}

	public static void OpenURLwithWarning(string url, string title, string message){
		// Opens only on OK; cancel does nothing.
		MsgBox.OKCancel (title, message, delegate {
			OpenURL(url);
		}, null);
	}
}
