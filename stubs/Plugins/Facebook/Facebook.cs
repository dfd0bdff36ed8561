// Stand-in for the Facebook Unity SDK (Facebook.Unity): logging in signs in the one local user the settings name; no network.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PluginsStandIn;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		// Signs in the settings' user, adding the asked permissions to those already granted.
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var user = PluginSettings.Section("facebook");
			var old = AccessToken.CurrentAccessToken;
			var granted = (old != null ? old.Permissions : Enumerable.Empty<string>()).Union(permissions ?? Enumerable.Empty<string>()).ToList();
			var token = new AccessToken { TokenString = (string)user["token"], UserId = (string)user["id"], Permissions = granted };
			AccessToken.CurrentAccessToken = token;
			var dict = new Dictionary<string, object> { { "access_token", token.TokenString }, { "user_id", token.UserId }, { "permissions", string.Join(",", granted) } };
			if (callback != null)
			{
				// This stub runs the callback at once, inside the login call, and never reports a
				// cancel or an error, whereas the SDK answers later, once the login dialog closes.
				callback(new Result { AccessToken = token, ResultDictionary = dict, RawResult = JsonConvert.SerializeObject(dict) });
			}
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		static readonly List<string> sentRequests = new List<string>();

		// Only the signed-in user's own profile ("me", "/me?fields=...") can be read, and app requests sent.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			var result = new Result();
			var path = query.Split('?')[0].Trim('/');
			if (!IsLoggedIn)
			{
				result.Error = "An active access token must be used to query information about the current user.";
			}
			else if (path == "me" && method == HttpMethod.GET)
			{
				var user = PluginSettings.Section("facebook");
				user.Remove("token");
				result.RawResult = user.ToString(Formatting.None);
				result.ResultDictionary = (Dictionary<string, object>)MiniJSON.Deserialize(result.RawResult);
			}
			else if (path == "me/apprequests" && method == HttpMethod.POST)
			{
				// a request to the users the form names, recorded for the signed-in user
				var to = formData != null && formData.ContainsKey("to") ? formData["to"].Split(',').ToList<object>() : new List<object>();
				var id = (900000000000001 + sentRequests.Count).ToString();
				sentRequests.Add(AccessToken.CurrentAccessToken.UserId + " " + id);
				var answer = new Dictionary<string, object> { { "request", id }, { "to", to } };
				result.RawResult = JsonConvert.SerializeObject(answer);
				result.ResultDictionary = answer;
			}
			else
			{
				// Any other Graph query gets this error in the stub, whereas the SDK would send it
				// to the Graph API.
				result.Error = "Graph request not available: " + query;
			}
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
