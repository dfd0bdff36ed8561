// Stand-in for the ZendaTo ad server (creatives, event logs) and the game server's ad rewards, click counters, global and
// friends leaderboards, song-request votes and search, and song ratings. Seeds: data/Ads.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	static class AdsScripts
	{
		const int AroundCount = 5;
		const int TopCount = 10;

		static Table Creatives { get { return Tables.Open("ZendaToCreatives", "CreativeId"); } }
		static Table Scores { get { return Tables.Open("AccountScores", "AccountId", "ProductId_Mode_Difficulty"); } }
		static Table Votes { get { return Tables.Open("SongVotes", "YoutubeId", "AccountId"); } }
		static Table Videos { get { return Tables.Open("SongRequests", "YoutubeId"); } }

		// The ad server (form field target = the client's targeting JSON): a scan (isScan=true) gets every creative, a
		// request those of its first placement whose format (cf), quality (cq) and video behaviour (vb) fit.
		[Script("api/v1/requests", Unsigned = true)]
		static void AdRequests(Request q, Reply r)
		{
			JObject target = JObject.Parse(q["target"] ?? "{}");
			IEnumerable<Item> creatives = Creatives.Items;
			if (!q.Bool("isScan"))
			{
				string pid = target["pids"] == null ? null : (string)target["pids"].FirstOrDefault();
				creatives = creatives.Where(c => c.SS("PlacementIds").Contains(pid) && FormatFits((long?)target["cf"] ?? 0, c.N("Format")) &&
					Fits((long?)target["cq"] ?? 0, c.N("Quality")) && Fits((long?)target["vb"] ?? 0, c.N("VideoBehaviour")));
			}
			r.Raw(JsonConvert.SerializeObject(new { creatives = creatives.Select(Creative) }));
		}

		static bool Fits(long wanted, long value)
		{
			return wanted == 0 || wanted == value;
		}

		// Formats as ZendaToCreativeFormat numbers them: any interstitial takes an image or a video one, any native likewise.
		static bool FormatFits(long wanted, long format)
		{
			return Fits(wanted, format) ||
				wanted == (long)ZendaToCreativeFormat.InterstitialAny && (format == (long)ZendaToCreativeFormat.InterstitialImage || format == (long)ZendaToCreativeFormat.InterstitialVideo) ||
				wanted == (long)ZendaToCreativeFormat.NativeAny && (format == (long)ZendaToCreativeFormat.NativeImage || format == (long)ZendaToCreativeFormat.NativeVideo);
		}

		// {cid, st:{pids,cf,cq,vb}, meta:{..}, con:[{conid, url, size, v, meta}]}; a content's file is one of data/files.
		static JObject Creative(Item c)
		{
			JArray contents = JArray.Parse(c.S("Contents") ?? "[]");
			foreach (JObject content in contents)
			{
				string file = (string)content["file"];
				FileInfo info = new FileInfo(Path.Combine(GameServer.DataPath, "files", file));
				content.Remove("file");
				content["url"] = GameServer.BaseUrl + "/files/" + file;
				content["size"] = info.Exists ? info.Length : 0;
			}
			return new JObject
			{
				["cid"] = c.S("CreativeId"),
				["st"] = new JObject { ["pids"] = new JArray(c.SS("PlacementIds")), ["cf"] = c.N("Format"), ["cq"] = c.N("Quality"), ["vb"] = c.N("VideoBehaviour") },
				["meta"] = JObject.Parse(c.S("Meta") ?? "{}"),
				["con"] = contents
			};
		}

		// The ad event logs (form field EventList = [{events, cid, pid, stamp, target, ssid}]), kept in ZendaToEvents.
		[Script("api/v1/events", Unsigned = true)]
		static void AdEvents(Request q, Reply r)
		{
			Table events = Tables.Open("ZendaToEvents", "EventId");
			foreach (JObject record in JArray.Parse(q["EventList"] ?? "[]"))
			{
				events.Put(new Item().Set("EventId", Guid.NewGuid().ToString("N")).Set("SessionId", (string)record["ssid"])
					.Set("CreativeId", (string)record["cid"]).Set("PlacementId", (string)record["pid"]).Set("Stamp", (long?)record["stamp"] ?? 0)
					.Set("Events", record["events"].Select(e => (string)e).ToList()));
			}
			r.Raw("{}");
		}

		// The reward of a fully watched incentivised ad at location loc (IncentAdRewards: AdLocation, Type, Value).
		[Script("core/adrw")]
		static void IncentAdReward(Request q, Reply r)
		{
			Item reward = Tables.Open("IncentAdRewards", "AdLocation").Get(q["loc"]);
			if (reward == null || q.Account == null)
			{
				r.Fail(404, "no reward for " + q["loc"]);
				return;
			}
			string type = reward.S("Type");
			r["rewardAmountReceived"] = reward.N("Value");
			r["conversionAttribute"] = type;
			r["balances"] = new Dictionary<string, long> { { type, Wallet.Add(q.Aid, type, reward.N("Value")) } };
		}

		// Counts a click on key.
		[Script("core/ctr")]
		static void Counter(Request q, Reply r)
		{
			Table counters = Tables.Open("Counters", "CounterKey");
			Item counter = counters.Get(q["key"]) ?? new Item().Set("CounterKey", q["key"]);
			counters.Put(counter.Set("Count", counter.N("Count") + 1));
			r["count"] = counter.N("Count");
		}

		// The global leaderboard of key (LeaderboardHelper.Key) over the best scores of AccountScores, one row per score
		// with its players ("aid::fbid::name"): rank is where score would stand (0 = best), then the rows just above
		// (forward) and from there down (backward), and the top rows.
		[Script("core/lbpd")]
		static void LeaderboardQuery(Request q, Reply r)
		{
			string key = q["key"];
			long score = q.Long("score");
			List<IGrouping<long, Item>> rows = Scores.Where(s => s.S("ProductId_Mode_Difficulty") == key && s.N("BestScore") > 0)
				.GroupBy(s => s.N("BestScore")).OrderByDescending(g => g.Key).ToList();
			r["productId_mode"] = key;
			r["topCount"] = Math.Min(TopCount, rows.Count);
			r["leaderboardQueryTops"] = Rows(key, rows.Take(TopCount));
			if (score > 0)
			{
				int rank = rows.Count(g => g.Key > score);
				r["rank"] = rank;
				r["score"] = score;
				r["leaderboardQueryForward"] = Rows(key, rows.Skip(Math.Max(0, rank - AroundCount)).Take(Math.Min(rank, AroundCount)));
				r["leaderboardQueryBackward"] = Rows(key, rows.Skip(rank).Take(AroundCount + 1));
			}
		}

		static object Rows(string key, IEnumerable<IGrouping<long, Item>> rows)
		{
			return new { Items = rows.Select(g => new Item().Set("ProductId_Mode", key).Set("Score", g.Key).Set("Accounts", g.Select(Player).ToList()).Ddb).ToList() };
		}

		static string Player(Item score)
		{
			Item account = Accounts.Table.Get(score.S("AccountId"));
			return score.S("AccountId") + "::" + (account == null ? "" : account.S("FacebookId")) + "::" + (account == null ? "" : account.S("DisplayName"));
		}

		// The best scores for key of the player's Facebook friends who play (FacebookFriends: FacebookId, Friends), 0 if unplayed.
		[Script("core/frlb")]
		static void FriendsLeaderboard(Request q, Reply r)
		{
			string fid = string.IsNullOrEmpty(q["fid"]) && q.Account != null ? q.Account.S("FacebookId") : q["fid"];
			Item friends = fid == null ? null : Tables.Open("FacebookFriends", "FacebookId").Get(fid);
			List<string> friendIds = friends == null ? new List<string>() : friends.SS("Friends");
			r["productId_mode"] = q["key"];
			r["friends"] = Accounts.Table.Where(a => friendIds.Contains(a.S("FacebookId"))).Select(a =>
			{
				Item best = Scores.Get(a.S("AccountId"), q["key"]);
				return new Dictionary<string, object>
				{
					{ "accountId", a.S("AccountId") }, { "facebookId", a.S("FacebookId") }, { "name", a.S("DisplayName") }, { "bestScore", best == null ? 0 : best.N("BestScore") }
				};
			}).ToList();
		}

		// A vote of account acid for the video ytid, once.
		[Script("core/svrq")]
		static void SongVote(Request q, Reply r)
		{
			bool already = Votes.Get(q["ytid"], q.Aid) != null;
			if (!already)
				Votes.Put(new Item().Set("YoutubeId", q["ytid"]).Set("AccountId", q.Aid).Set("Stamp", GameServer.UnixNow));
			r["alreadyVoted"] = already;
		}

		// The search resolver: the videos of SongRequests (YoutubeId, Title, Channel, Thumbnail) whose title or channel holds
		// every word of keyword (words joined by '+' or spaces), as YouTube lists them.
		[Script("api/search", Unsigned = true)]
		static void Search(Request q, Reply r)
		{
			string[] words = (q["keyword"] ?? "").Split(new[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			r.Raw(JsonConvert.SerializeObject(new
			{
				items = Videos.Items.Where(v => words.All(w => (v.S("Title") + " " + v.S("Channel")).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)).Select(v => new
				{
					id = new { videoId = v.S("YoutubeId") },
					snippet = new { title = v.S("Title"), channelTitle = v.S("Channel"), thumbnails = new { medium = new { url = v.S("Thumbnail") } } }
				})
			}));
		}

		// A rating r of account acid for song pid on lane l and difficulty d, once.
		[Script("core/srrq")]
		static void SongRating(Request q, Reply r)
		{
			Table ratings = Tables.Open("SongRatings", "ProductId_Lane_Difficulty", "AccountId");
			string key = q["pid"] + "_" + q["l"] + "_" + q["d"];
			bool already = ratings.Get(key, q.Aid) != null;
			if (!already)
				ratings.Put(new Item().Set("ProductId_Lane_Difficulty", key).Set("AccountId", q.Aid).Set("Rating", q.Long("r")));
			r["alreadyRated"] = already;
		}
	}
}
