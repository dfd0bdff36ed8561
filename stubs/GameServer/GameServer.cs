// Stand-in of the game's server (and its file downloads): a plain HTTP server on loopback that answers the
// scripts the client names in ServerScripts, from tables seeded by data files and kept in memory.
// It is no part of the game: the real server cannot be had here.
//
// Wire protocol (fixed by the client: EncodeHelper, DatabaseHubTransaction, ResponseBase, FileManagerTransaction):
//   POST /<script>.php?<query>   form fields st (ticks) and sh = EncodeHelper.SimpleHash(rhs + st + lhs), checked.
//   Answer: AES_encrypt of {"j": inner JSON text, "s": signature, "t": ticks}; the inner JSON holds ok, error,
//   errorcode, errorMessage, resync, down, report, requestToken (echo of `token`) and the script's own fields.
//   Table items travel DynamoDB-shaped: {"Attr":{"S":"v"}}, {"Num":{"N":"5"}}, {"Multi":{"SS":["a","b"]}}.
//
// Use: GameServer.Start() (port of the client's ThapsterConfig.json server1) or Start(port); Stop(); Reset()
// reloads the seeds and forgets every account.
//
// Adding scripts (one file per area: Scripts/<Area>Scripts.cs):
//   namespace GameServerStandIn
//   {
//       static class ShopScripts
//       {
//           [Script("core/pby")]                        // the ServerScripts path without ".php"
//           static void Purchase(Request q, Reply r)
//           {
//               Item account = q.Account;               // the "Accounts" row of aid/acid (null if none)
//               long price = q.Long("extc");            // q["name"]: query, then form field; q.Long/q.Bool
//               if (Wallet.Balance(q.Aid, "ThapCoin") < price) { r.Fail(402, "not enough coins"); return; }
//               long balance = Wallet.Add(q.Aid, "ThapCoin", -price);
//               Item row = Tables.Open("Inventories", "AccountId", "ProductId").Put(
//                   new Item().Set("AccountId", q.Aid).Set("ProductId", q["pid"]));
//               r["currentBalance"] = balance;          // any JSON value; Items as row.Ddb, lists as Item.DdbList(..)
//               r["body"] = new { Item = row.Ddb };
//               r["inventoryVersion"] = Tables.Get("Inventories").VersionOf(q.Aid);
//           }
//       }
//   }
// Every static method with [Script] (public or not, any class of this assembly) is found at Start. r.Fail(code,
// message) answers ok=false/error=true; r.Raw(text) / r.Raw(bytes, type) answer a plain body without the envelope.
// [Script("api/v1/requests", Unsigned = true)] serves callers that do not sign (any path, GET or POST).
// Seeds: stubs/GameServer/data/<Area>.json (any name), an object of tables:
//   { "Guardians": { "HashKey": "GuardianId", "RangeKey": null, "Items": [ { "GuardianId": {"S": "G1"}, ... } ] } }
// Files load in name order and merge by table name (the first to name a table sets its keys). Account tables have
// hash key AccountId and are declared empty in Core.json; core/qry answers an account's rows, core/scn whole tables.
// Files under data/files/<bucket>/<key> are served at /files/... (see common/s3dlurl; a missing one is 404; .mp4 as video).
// Helpers: Tables.Open/Get, Accounts (Table, Create, VipRemain), Wallet (Balance, Add), CoreScripts.GameVar(name),
// GameServer.Now/UnixNow/Today (TimeShift moves the server's clock for tests).
// Requests are handled one at a time under GameServer.Gate; tests may lock it to read or change the tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ScriptAttribute : Attribute
	{
		public readonly string Name;
		// for callers that do not sign (the ad server, outside services): no st/sh check
		public bool Unsigned;

		public ScriptAttribute(string name)
		{
			Name = name;
		}
	}

	public static class GameServer
	{
		public static readonly object Gate = new object();
		static readonly Dictionary<string, Action<Request, Reply>> scripts = new Dictionary<string, Action<Request, Reply>>();
		static readonly HashSet<string> unsigned = new HashSet<string>();
		static HttpListener listener;
		static Thread thread;

		public static int Port { get; private set; }
		public static string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
		public static string DataPath { get { return Path.Combine(AppContext.BaseDirectory, "GameServerData"); } }
		public static bool IsRunning { get { return listener != null; } }

		// The server's clock (UTC); tests may move it on with TimeShift (e.g. to the next day).
		public static TimeSpan TimeShift;
		public static DateTime Now { get { return DateTime.UtcNow + TimeShift; } }
		public static long UnixNow { get { return (long)(Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; } }
		public static string Today { get { return Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture); } }

		// Every request handled, "script" or "files/path": tests and the launcher may watch them.
		public static event Action<string> Handled;

		// The port of the client's settings (ThapsterConfig.json beside the game).
		public static int ConfiguredPort
		{
			get
			{
				JObject config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ThapsterConfig.json")));
				return new Uri((string)config["server1"]).Port;
			}
		}

		public static void Start()
		{
			Start(ConfiguredPort);
		}

		public static void Start(int port)
		{
			// The outside hosts the game names (*.example: the ad server, the song search) are this server.
			if (Environment.GetEnvironmentVariable("GAME_HOSTS") == null)
				Environment.SetEnvironmentVariable("GAME_HOSTS", "*.example=127.0.0.1:" + port);
			lock (Gate)
			{
				if (listener != null)
					return;
				if (scripts.Count == 0)
				{
					try
					{
						FindScripts();
					}
					catch (Exception)
					{
						scripts.Clear();
						unsigned.Clear();
						throw;
					}
				}
				if (Tables.All.Count == 0)
					Tables.LoadSeeds(DataPath);
				Port = port;
				listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				HttpListener l = listener;
				thread = new Thread(() => Serve(l)) { IsBackground = true, Name = "GameServer" };
				thread.Start();
			}
		}

		public static void Stop()
		{
			HttpListener l;
			lock (Gate)
			{
				l = listener;
				listener = null;
			}
			if (l != null)
				l.Close();
		}

		// Back to the seeds, with no accounts.
		public static void Reset()
		{
			lock (Gate)
			{
				Tables.All.Clear();
				Tables.LoadSeeds(DataPath);
				TimeShift = TimeSpan.Zero;
			}
		}

		static void FindScripts()
		{
			foreach (Type type in typeof(GameServer).Assembly.GetTypes())
			{
				foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					foreach (ScriptAttribute a in m.GetCustomAttributes<ScriptAttribute>())
					{
						if (scripts.ContainsKey(a.Name))
							throw new InvalidOperationException("GameServer: script " + a.Name + " is registered twice (" + scripts[a.Name].Method.DeclaringType.Name + ", " + type.Name + ")");
						scripts[a.Name] = (Action<Request, Reply>)m.CreateDelegate(typeof(Action<Request, Reply>));
						if (a.Unsigned)
							unsigned.Add(a.Name);
					}
				}
			}
		}

		static void Serve(HttpListener l)
		{
			while (l.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = l.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					lock (Gate)
						Handle(context);
				}
				catch (Exception e)
				{
					Console.WriteLine("GameServer: " + e);
					Send(context.Response, 500, Encoding.UTF8.GetBytes(e.Message), "text/plain");
				}
			}
		}

		static void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimStart('/');
			if (path.StartsWith("files/"))
			{
				Handled?.Invoke(path);
				if (File.Exists(Path.Combine(DataPath, Uri.UnescapeDataString(path))))
					Send(context.Response, 200, PatchScripts.Read(Uri.UnescapeDataString(path.Substring(6))), path.EndsWith(".mp4") ? "video/mp4" : "application/octet-stream");
				else
					Send(context.Response, 404, Encoding.UTF8.GetBytes("no file " + path), "text/plain");
				return;
			}
			string script = path.EndsWith(".php") ? path.Substring(0, path.Length - 4) : path;
			Action<Request, Reply> action;
			if (!scripts.TryGetValue(script, out action))
			{
				Send(context.Response, 404, Encoding.UTF8.GetBytes("no script " + script), "text/plain");
				return;
			}
			Request q = new Request(script, context.Request);
			if (!unsigned.Contains(script) && !q.IsSigned)
			{
				Send(context.Response, 403, Encoding.UTF8.GetBytes("bad signature"), "text/plain");
				return;
			}
			Handled?.Invoke(script);
			Reply r = new Reply();
			r["requestToken"] = q["token"];
			action(q, r);
			if (r.RawBody != null)
				Send(context.Response, 200, r.RawBody, r.RawType);
			else
				Send(context.Response, 200, Encoding.UTF8.GetBytes(Envelope(JsonConvert.SerializeObject(r.Fields))), "text/plain");
		}

		// The signed, encrypted wrapping that ResponseBase.ParseTransaction checks.
		public static string Envelope(string j)
		{
			long lhs, rhs;
			EncodeHelper.Get3(out lhs, out rhs);
			long ticks = DateTime.UtcNow.Ticks;
			string t = ticks.ToString();
			long n = lhs + 413910L + 356L + 47647L - 34L + ticks;
			long x = rhs + 23456L + 4564565L - 6909068L - ticks;
			string s = EncodeHelper.SimpleHash(n + j + EncodeHelper.SimpleHash(t) + x);
			return EncodeHelper.AES_encrypt(JsonConvert.SerializeObject(new Dictionary<string, string> { { "j", j }, { "s", s }, { "t", t } }));
		}

		static void Send(HttpListenerResponse response, int status, byte[] body, string type)
		{
			try
			{
				response.StatusCode = status;
				response.ContentType = type;
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
				response.Close();
			}
			catch (Exception)
			{
				// the client went away
			}
		}
	}

	// One call: its script, query and form fields.
	public class Request
	{
		public readonly string Script;
		public readonly Dictionary<string, string> Query;
		public readonly Dictionary<string, string> Form;
		public readonly string Body;

		public Request(string script, HttpListenerRequest request)
		{
			Script = script;
			Query = Parse(request.Url.Query.TrimStart('?'), false);
			Body = "";
			if (request.HasEntityBody)
			{
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
					Body = reader.ReadToEnd();
			}
			Form = Parse(Body, true);
		}

		// The client escapes the characters a URL cannot hold raw; some values it escapes itself (AccountSync).
		static Dictionary<string, string> Parse(string text, bool plusIsSpace)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string part in text.Split('&'))
			{
				if (part.Length == 0)
					continue;
				int eq = part.IndexOf('=');
				string key = eq < 0 ? part : part.Substring(0, eq);
				string value = eq < 0 ? "" : part.Substring(eq + 1);
				if (plusIsSpace)
					value = value.Replace('+', ' ');
				fields[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
			}
			return fields;
		}

		// Query first, then form; null when absent.
		public string this[string name]
		{
			get
			{
				string v;
				if (Query.TryGetValue(name, out v) || Form.TryGetValue(name, out v))
					return v;
				return null;
			}
		}

		public long Long(string name, long valueIfAbsent = 0)
		{
			long v;
			return long.TryParse(this[name], out v) ? v : valueIfAbsent;
		}

		public double Double(string name, double valueIfAbsent = 0)
		{
			double v;
			return double.TryParse(this[name], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : valueIfAbsent;
		}

		// "1", "true", "True", "yes" count as true.
		public bool Bool(string name)
		{
			string v = this[name];
			return v != null && (v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase));
		}

		// The account the call names (aid, else acid).
		public string Aid
		{
			get { return string.IsNullOrEmpty(this["aid"]) ? this["acid"] : this["aid"]; }
		}

		public Item Account
		{
			get { return string.IsNullOrEmpty(Aid) ? null : Accounts.Table.Get(Aid); }
		}

		public bool IsSigned
		{
			get
			{
				long lhs, rhs;
				EncodeHelper.Get3(out lhs, out rhs);
				string st, sh;
				return Form.TryGetValue("st", out st) && Form.TryGetValue("sh", out sh) && sh == EncodeHelper.SimpleHash(rhs + st + lhs);
			}
		}
	}

	// The inner JSON of the answer (ok=true unless Fail), or a plain body.
	public class Reply
	{
		public readonly Dictionary<string, object> Fields = new Dictionary<string, object>
		{
			{ "ok", true }, { "error", false }, { "errorcode", 0 }, { "errorMessage", "" },
			{ "resync", false }, { "down", false }, { "report", false }
		};
		public byte[] RawBody;
		public string RawType;

		public object this[string key]
		{
			get { object v; return Fields.TryGetValue(key, out v) ? v : null; }
			set { Fields[key] = value; }
		}

		public void Fail(int code, string message)
		{
			Fields["ok"] = false;
			Fields["error"] = true;
			Fields["errorcode"] = code;
			Fields["errorMessage"] = message;
		}

		public void Raw(string text)
		{
			Raw(Encoding.UTF8.GetBytes(text), "text/plain");
		}

		public void Raw(byte[] body, string type)
		{
			RawBody = body;
			RawType = type;
		}
	}
}
