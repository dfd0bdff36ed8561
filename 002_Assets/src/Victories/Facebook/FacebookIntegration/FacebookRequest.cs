using UnityEngine;
using System;

// Facebook requests the app was opened with (the request_ids of its launch URL), told to the player once the home menu is idle.
public static class FacebookRequest
{
    const string RequestIdsKey = "request_ids=";
    static string pendingRequestIds;

    public static void CheckLaunchURL()
    {
        string url = Application.absoluteURL;
        int start = string.IsNullOrEmpty(url) ? -1 : url.IndexOf(RequestIdsKey);
        if (start < 0)
            return;
        start += RequestIdsKey.Length;
        int end = url.IndexOf('&', start);
        pendingRequestIds = Uri.UnescapeDataString(end < 0 ? url.Substring(start) : url.Substring(start, end - start));
    }

    public static void TryShowRequestDialog()
    {
        if (string.IsNullOrEmpty(pendingRequestIds) || !FacebookConnect2.IsConnected)
            return;
        pendingRequestIds = null;
        MsgBox.OK(Locale.Strings.Facebook, Locale.Strings.facebookSocialRequest);
    }
}
