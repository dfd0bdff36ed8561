/*
 * LogIn chains asynchronous steps, each started from the callback of the one before. It
 * initialises the SDK if needed, logs in with read and then publish permissions, and fetches the
 * profile fields through the Graph API. The caller gets a FacebookConnectResult either from
 * Failed, at the first failed login step, or from the profile reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;

// The game's Facebook sign-in over the Facebook SDK: logs the player in (read, then publish permissions),
// reads the profile, logs out and opens Facebook dialogs.
public static class FacebookConnect2
{
    const string ProfileFields = "id,name,email,birthday,gender,locale,timezone,age_range";
    static readonly string[] ReadPermissions = { "public_profile", "email", "user_friends", "user_birthday" };
    static readonly string[] PublishPermissions = { FacebookConnect.PublishPermission };

    public static bool IsConnected
    {
        get { return FB.IsLoggedIn; }
    }

    public static string UserID
    {
        // Null while no access token exists.
        get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
    }

    public static void LogIn(Action<FacebookConnectResult> callback)
    {
        if (!FB.IsInitialized)
        {
            // After initialising, LogIn starts over from the top.
            FB.Init(() => LogIn(callback));
            return;
        }
        FB.LogInWithReadPermissions(ReadPermissions, (read) =>
        {
            if (Failed(read, callback))
                return;
            // Publish permissions are asked for only after the read login succeeded.
            FB.LogInWithPublishPermissions(PublishPermissions, (publish) =>
            {
                if (Failed(publish, callback))
                    return;
                FB.API("me?fields=" + ProfileFields, HttpMethod.GET, (me) =>
                {
                    FacebookConnectResult result = new FacebookConnectResult();
                    result.errorMessage = me.Error;
                    // Any error text marks the result failed and leaves the profile fields null.
                    result.success = string.IsNullOrEmpty(me.Error);
                    if (result.success)
                    {
                        IDictionary<string, object> profile = me.ResultDictionary;
                        result.id = Text(profile, "id");
                        result.email = Text(profile, "email");
                        result.name = Text(profile, "name");
                        result.birthday = Text(profile, "birthday");
                        result.gender = Text(profile, "gender");
                        result.locale = Text(profile, "locale");
                        result.timezone = Text(profile, "timezone");
                        object ageRange;
                        // age_range is a nested dictionary; its min and max are copied only when
                        // it has that shape.
                        if (profile.TryGetValue("age_range", out ageRange) && ageRange is IDictionary<string, object> range)
                        {
                            result.agerange_min = Text(range, "min");
                            result.agerange_max = Text(range, "max");
                        }
                    }
                    callback(result);
                });
            });
        });
    }

    static bool Failed(ILoginResult login, Action<FacebookConnectResult> callback)
    {
        // A login counts as done only with a token, no error and no cancel. Otherwise the result
        // has success false, and isInterrupt is set when the login was cancelled.
        if (login.AccessToken != null && string.IsNullOrEmpty(login.Error) && !login.Cancelled)
            return false;
        FacebookConnectResult result = new FacebookConnectResult();
        result.isInterrupt = login.Cancelled;
        result.errorMessage = login.Error;
        callback(result);
        return true;
    }

    static string Text(IDictionary<string, object> values, string key)
    {
        object value;
        // Missing keys and null values give null; other values are formatted invariantly, so a
        // number 25 becomes "25".
        return values.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
    }

    public static void LogOut()
    {
        FB.LogOut();
    }

    // Sends a dialog request ("apprequests", ...) with its parameters.
    public static void ShowDialog(string method, Dictionary<string, string> parameters)
    {
        // Posts to me/<method>; the reply is only logged and nothing is called back.
        FB.API("me/" + method, HttpMethod.POST, (r) =>
        {
            UnityEngine.Debug.Log("Facebook " + method + ": " + (string.IsNullOrEmpty(r.Error) ? r.RawResult : r.Error));
        }, parameters);
    }
}
