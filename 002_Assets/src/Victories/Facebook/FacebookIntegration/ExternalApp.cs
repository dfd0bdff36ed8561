using System;
using UnityEngine;

// Sends the player out of the game to a Facebook page or to the store page to review the app.
public static class ExternalApp
{
    // Opens the page in the Facebook app, else in the browser; onReturn follows.
    public static void OpenFanpage(string openGraphId, Action onReturn)
    {
        GlobalManager.instance.OpenFacebookPage(openGraphId, onReturn);
    }

    // Asks first: OK opens the store page and calls callback, Cancel calls cancelCallback.
    public static void OpenReview(Action callback, Action cancelCallback)
    {
        MsgBox.OKCancel(Locale.Strings.giveUsReview, Locale.Strings.thisWillOpenPlayStore, () =>
        {
            Application.OpenURL(ClientSettings.AppReviewPlatformURL);
            callback();
        }, cancelCallback);
    }
}
