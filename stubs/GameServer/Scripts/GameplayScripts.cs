// Stand-in for the game server's play scripts: the play ticket (core/ppy), the score (core/scsm), who is playing a song
// now (core/lvct) and the most voted song requests (core/tpvs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServerStandIn
{
	static class GameplayScripts
	{
		static Table Products { get { return Tables.Open("Products", "ProductId"); } }
		// Plays asked for and not yet scored: PlayRequestId, AccountId, ProductId, Started (unix s), ThemeId, GuardianInstanceIds.
		static Table OpenPlays { get { return Tables.Open("OpenPlays", "PlayRequestId"); } }

		// A play ticket: free, owned or pass plays cost nothing; arcade plays spend the price in the chosen currency.
		[Script("core/ppy")]
		static void PlayRequest(Request q, Reply r)
		{
			Item account = q.Account;
			Item product = Products.Get(q["pid"]);
			if (account == null || product == null || product.S("ProductType") != "Level")
			{
				r.Fail(404, "Invalid product to play");
				return;
			}
			string aid = q.Aid, pid = q["pid"], ccy = q["ccy"];
			Table plays = Tables.Open("AccountPlays", "AccountId", "Date_ProductId");
			Item today = plays.Get(aid, GameServer.Today + "_" + pid) ?? new Item().Set("AccountId", aid).Set("Date_ProductId", GameServer.Today + "_" + pid);
			string kind;
			if (ccy == "tp" || ccy == "tc" || ccy == "tmticket")
			{
				string currency = ccy == "tp" ? "ThapPoint" : ccy == "tc" ? "ThapCoin" : "TmTicket";
				long price = product.N(ccy == "tp" ? "ArcadeThapPoint" : ccy == "tc" ? "ArcadeThapCoin" : "TM_Ticket");
				if (Wallet.Balance(aid, currency) < price)
				{
					r.Fail(402, "You don't have enough " + currency);
					return;
				}
				Wallet.Add(aid, currency, -price);
				kind = "ArcadePlay";
			}
			else if (Tables.Open("Inventories", "AccountId", "ProductId").Get(aid, pid) != null)
				kind = "PurchasedPlay";
			else if (product.Yes("FreeActive") && (product.N("FreeDailyLimit") == 0 || today.N("FreePlay") < product.N("FreeDailyLimit")))
				kind = "FreePlay";
			else if (account.SS("Passes").Contains("all") || account.SS("Passes").Contains(product.S("LabelId")))
				kind = "PassPlay";
			else if (q["expm"] == "Arcade")
				kind = "AdPlay"; // a free play of a paid song, earned by watching an ad
			else
			{
				r.Fail(403, "This song is not free to play");
				return;
			}
			plays.Put(today.Set(kind, today.N(kind) + 1));
			string playRequestId = Guid.NewGuid().ToString("N");
			OpenPlays.Put(new Item().Set("PlayRequestId", playRequestId).Set("AccountId", aid).Set("ProductId", pid).Set("Started", GameServer.UnixNow)
				.Set("ThemeId", q["themeid"]).Set("GuardianInstanceIds", q["gdinstids"]));
			r["productId"] = pid;
			r["playRequestId"] = playRequestId;
			r["playCode"] = EncodeHelper.SimpleHash(playRequestId);
			r["playsVersion"] = plays.VersionOf(aid);
			r["playedDate"] = GameServer.Today;
			r["currentThapPoint"] = Wallet.Balance(aid, "ThapPoint");
			r["currentThapCoin"] = Wallet.Balance(aid, "ThapCoin");
			r["currentTmTicket"] = Wallet.Balance(aid, "TmTicket");
		}

		// Records the score of a play ticket: bests, trophies, the exp and coins earned.
		[Script("core/scsm")]
		static void ScoreSubmit(Request q, Reply r)
		{
			Item account = q.Account;
			Item play = OpenPlays.Get(q["prid"]);
			if (account == null || play == null || play.S("AccountId") != q.Aid || play.S("ProductId") != q["pid"])
			{
				r.Fail(409, "No such play");
				return;
			}
			OpenPlays.Delete(play);
			string aid = q.Aid, pid = q["pid"];
			bool isThapster = q.Bool("istm"), isDead = q.Bool("isde");
			long score = q.Long("ss"), combo = q.Long("sc"), perfect = q.Long("sp");
			double accuracy = q.Double("acy");
			Table regions = Tables.Open("AppRegionMeta", "AppRegionId");
			Item region = regions.Where(i => aid.StartsWith(i.S("AccountPoolId") + ":")).FirstOrDefault(); // the player's, as its account pool names it
			string pool = region == null ? "" : region.S("LeaderboardPoolId");
			string key = (string.IsNullOrEmpty(pool) ? "" : pool + ":") + (isThapster ? "TM_" : "") + pid + "_" + q["m"] + "_" + q["d"];

			Table scores = Tables.Open("AccountScores", "AccountId", "ProductId_Mode_Difficulty");
			Item row = scores.Get(aid, key) ?? new Item().Set("AccountId", aid).Set("ProductId_Mode_Difficulty", key);
			row.Set("BestScore", Math.Max(row.N("BestScore"), score)).Set("BestCombo", Math.Max(row.N("BestCombo"), combo))
				.Set("BestPerfect", Math.Max(row.N("BestPerfect"), perfect)).Set("PlayCount", row.N("PlayCount") + 1).Set("LastUpdate", GameServer.Today);
			double best;
			if (!double.TryParse(row.S("BestAccuracy"), NumberStyles.Float, CultureInfo.InvariantCulture, out best) || accuracy > best)
				row.Set("BestAccuracy", accuracy.ToString("0.####", CultureInfo.InvariantCulture));
			bool cleared = !isDead && accuracy >= 0.5;
			long maxCombo = MaxCombo(Products.Get(pid), q["m"], q["d"], isThapster);
			if (cleared)
				row.Set("Clear", row.N("Clear") + 1);
			if (cleared && maxCombo > 0 && combo >= maxCombo)
				row.Set("AllCombo", row.N("AllCombo") + 1);
			if (cleared && maxCombo > 0 && perfect >= maxCombo)
				row.Set(isThapster ? "AllThapster" : "AllPerfect", row.N(isThapster ? "AllThapster" : "AllPerfect") + 1);
			scores.Put(row);

			long expGain = isDead ? 0 : Math.Min(60, 10 + score / 20000);
			long tcGain = isDead ? 0 : score / 100000 * 5;
			account.Set("Exp", account.N("Exp") + expGain);
			r["scoresVersion"] = scores.VersionOf(aid);
			r["newScoreRecord"] = new Dictionary<string, object> { { "Item", row.Ddb } };
			r["expGain"] = expGain;
			r["expTotal"] = account.N("Exp");
			r["tcGain"] = tcGain;
			r["tcTotal"] = Wallet.Add(aid, "ThapCoin", tcGain);
			// the band's guardians gain the song's exp up to their EvolveExp (and the levels it makes); the theme's egg gains HatchExp and hatches at its IncubationExp
			Table guardians = Tables.Open("AccountGuardians", "AccountId", "GuardianInstanceId");
			var gains = new Dictionary<string, long>();
			List<Item> band = (play.S("GuardianInstanceIds") ?? "").Split(',').Select(id => guardians.Get(aid, id)).Where(g => g != null).ToList();
			foreach (Item g in band)
			{
				long exp = GuardiansScripts.ExpAfter(g, expGain);
				gains[g.S("GuardianInstanceId")] = exp - g.N("Exp");
				guardians.Put(g.Set("Exp", exp).Set("Level", GuardiansScripts.Level(g)).Set("LastUpdated", GameServer.UnixNow));
			}
			Table inventories = Tables.Open("Inventories", "AccountId", "ProductId");
			Item theme = play.S("ThemeId") == null ? null : inventories.Get(aid, play.S("ThemeId"));
			string egg = theme == null ? null : theme.S("IncubatingEgg");
			r["isHatching"] = egg != null;
			r["eggJustHatched"] = false;
			if (egg != null)
			{
				int type = int.Parse(egg.Substring(4));
				long gain = long.Parse(CoreScripts.GameVar("HatchExp")), need = long.Parse(CoreScripts.GameVar("IncubationExpEgg-" + type));
				r["hatchingEggType"] = type;
				r["eggExp"] = Math.Min(theme.N("HatchExp") + gain, need);
				r["eggExpGain"] = gain;
				r["themeProductId"] = theme.S("ProductId");
				theme.Set("HatchExp", theme.N("HatchExp") + gain);
				if (theme.N("HatchExp") >= need)
				{
					Item hatched = guardians.Put(new Item().Set("AccountId", aid).Set("GuardianInstanceId", Guid.NewGuid().ToString("N").Substring(0, 12))
						.Set("GuardianId", GuardiansScripts.Draw(GuardiansScripts.Guardians.Where(g => string.IsNullOrEmpty(g.S("ParentId")) && g.N("InstrumentId") == type).ToList(), "Chance").S("GuardianId"))
						.Set("Exp", 0L).Set("Level", 1L).Set("HostingThemeId", theme.S("ProductId")).Set("LastUpdated", GameServer.UnixNow));
					band.Add(hatched);
					theme.Set("IncubatingEgg", null).Set("HatchExp", null);
					r["eggJustHatched"] = true;
					r["hatchedGuardianInstanceId"] = hatched.S("GuardianInstanceId");
				}
				inventories.Put(theme);
				r["themeDdbItem"] = new Dictionary<string, object> { { "Item", theme.Ddb } };
				r["inventoryVersion"] = inventories.VersionOf(aid);
			}
			r["guardians"] = band.Select(g => new Dictionary<string, object> { { "ddbItem", new Dictionary<string, object> { { "Item", g.Ddb } } },
				{ "expGain", gains.ContainsKey(g.S("GuardianInstanceId")) ? gains[g.S("GuardianInstanceId")] : 0 } }).ToList();
			r["accountGuardiansVersion"] = guardians.VersionOf(aid);
		}

		// The product's MaxInfo_<m>_<d> ({"MaxCombo":n,"TM_MaxCombo":n}); 0 when unknown.
		static long MaxCombo(Item product, string mode, string difficulty, bool isThapster)
		{
			string info = product == null ? null : product.S("MaxInfo_" + mode + "_" + difficulty);
			if (string.IsNullOrEmpty(info))
				return 0;
			Newtonsoft.Json.Linq.JToken value = Newtonsoft.Json.Linq.JObject.Parse(info)[isThapster ? "TM_MaxCombo" : "MaxCombo"];
			return value == null ? 0 : (long)value;
		}

		// Players in the song now: play tickets of the last ten minutes not yet scored.
		[Script("core/lvct")]
		static void LiveCount(Request q, Reply r)
		{
			long since = GameServer.UnixNow - 600;
			r["count"] = OpenPlays.Where(p => p.S("ProductId") == q["pid"] && p.N("Started") >= since).Count();
		}

		// The song requests with the most votes ("SongVotes": a row per YoutubeId and AccountId), with their titles
		// from "SongRequests" (YoutubeId, Title, Channel, Thumbnail).
		[Script("core/tpvs")]
		static void TopVotes(Request q, Reply r)
		{
			Table requests = Tables.Open("SongRequests", "YoutubeId");
			r["verify"] = Tables.Open("SongVotes", "YoutubeId", "AccountId").Items.GroupBy(v => v.S("YoutubeId"))
				.OrderByDescending(g => g.Count()).Take(20)
				.Select(g => requests.Get(g.Key) ?? new Item().Set("YoutubeId", g.Key))
				.Select(s => new Dictionary<string, object> { { "Title", s.S("Title") }, { "Channel", s.S("Channel") }, { "YoutubeId", s.S("YoutubeId") }, { "Thumbnail", s.S("Thumbnail") } })
				.ToList();
		}
	}
}
