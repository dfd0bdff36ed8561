// Stand-in for the game server's start and account scripts: status, account sync, sign-in, region, push subscription,
// daily login, file URLs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServerStandIn
{
	static class CoreScripts
	{
		// The versions core/sync reports, by answer field: tables shared by all, then each account's own.
		static readonly Dictionary<string, string> tableVersions = new Dictionary<string, string>
		{
			{ "gameVarsTableVersion", "GameVars" }, { "productsTableVersion", "Products" }, { "musicLabelsTableVersion", "MusicLabels" },
			{ "artistsTableVersion", "Artists" }, { "iapTableVersion", "IAP" }, { "adNetworksTableVersion", "AdNetworks" },
			{ "conversionsTableVersion", "Conversions" }, { "achievementsTableVersion", "Achievements" },
			{ "appRegionMetaTableVersion", "AppRegionMeta" }, { "incentActivityTableVersion", "IncentActivity" },
			{ "guardiansTableVersion", "Guardians" }
		};
		static readonly Dictionary<string, string> accountTableVersions = new Dictionary<string, string>
		{
			{ "inventoryVersion", "Inventories" }, { "scoresVersion", "AccountScores" }, { "playsVersion", "AccountPlays" },
			{ "achievementsVersion", "AccountAchievements" }, { "incentActivityVersion", "AccountIncentActivity" },
			{ "accountGuardiansVersion", "AccountGuardians" }
		};

		public static string GameVar(string name)
		{
			Item v = Tables.Open("GameVars", "GameVarName").Get(name);
			return v == null ? null : v.S("Value");
		}

		[Script("stat")]
		static void Status(Request q, Reply r)
		{
			r["unixtime"] = GameServer.UnixNow;
			r["isMaintenance"] = GameVar("Maintenance") == "Yes";
			r["maintenanceMessage"] = GameVar("MaintenanceMessage") ?? "";
		}

		// The account of aid; with none named, the device's guest account; else a new one.
		[Script("core/sync")]
		static void Sync(Request q, Reply r)
		{
			string did = q["did"];
			Item account = q.Account;
			if (account == null && string.IsNullOrEmpty(q.Aid) && !string.IsNullOrEmpty(did))
				account = Accounts.Table.Where(a => a.S("DeviceId") == did && a.S("FacebookId") == null).FirstOrDefault();
			if (account == null)
				account = Accounts.Create(did, q.Aid);
			string aid = account.S("AccountId");
			if (!string.IsNullOrEmpty(did))
				account.Set("DeviceId", did).Set("TrustedDevices", account.SS("TrustedDevices").Append(did));
			if (!string.IsNullOrEmpty(q["onesigid"]))
				account.Set("OneSignalId", q["onesigid"]);
			account.Set("LastSync", GameServer.UnixNow);
			if (q.Bool("launch"))
				account.Set("Launches", account.N("Launches") + 1);

			r["resolvedAccountId"] = aid;
			r["accountDisplayName"] = account.S("DisplayName");
			r["exp"] = account.N("Exp");
			r["passes"] = new Dictionary<string, object> { { "SS", account.SS("Passes") } };
			r["passDailyLimit"] = long.Parse(GameVar("PassDailyLimit") ?? "0", CultureInfo.InvariantCulture);
			r["unixtime"] = GameServer.UnixNow;
			r["timeRemain"] = Accounts.VipRemain(account);
			r["fsd"] = account.S("FSD") ?? "";
			r["fsdlimit"] = long.Parse(GameVar("FSDLimit") ?? "0", CultureInfo.InvariantCulture);
			r["betaUnlocked"] = account.Yes("BetaUnlocked");
			r["isLaunch"] = q.Bool("launch");
			r["trusted"] = true;
			foreach (KeyValuePair<string, string> t in tableVersions)
				r[t.Key] = Tables.VersionOf(t.Value);
			foreach (KeyValuePair<string, string> t in accountTableVersions)
				r[t.Key] = Tables.Get(t.Value) == null ? "0" : Tables.Get(t.Value).VersionOf(aid);
			r["currentTopChart"] = GameVar("CurrentTopChart") ?? "";
			r["previousTopChart"] = GameVar("PreviousTopChart") ?? "";
			Dictionary<string, object> accountData = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> a in Wallet.Of(aid).Where(a => a.Key != "AccountId"))
				accountData[a.Key] = new Dictionary<string, object> { { "N", Wallet.Of(aid).S(a.Key) } };
			r["accountData"] = accountData;
		}

		[Script("core/dck")]
		static void CheckTrustedDevice(Request q, Reply r)
		{
			Item account = q.Account;
			r["trusted"] = account != null && account.SS("TrustedDevices").Contains(q["did"]);
		}

		// Signs in with Facebook: the account already bound to fid, else binds the caller's guest account, else a new one.
		[Script("core/fbli")]
		static void FacebookLogin(Request q, Reply r)
		{
			string fid = q["fid"];
			if (string.IsNullOrEmpty(fid))
			{
				r.Fail(400, "no facebook id");
				return;
			}
			Item account = Accounts.Table.Where(a => a.S("FacebookId") == fid).FirstOrDefault();
			if (account == null)
			{
				account = q.Account;
				if (account == null || account.S("FacebookId") != null)
					account = Accounts.Create(q["did"], q.Aid);
				account.Set("FacebookId", fid);
			}
			if (!string.IsNullOrEmpty(q["fn"]))
				account.Set("DisplayName", q["fn"]);
			account.Set("FacebookEmail", q["fe"]).Set("FacebookLocale", q["flc"]).Set("DeviceId", q["did"]);
			r["loggedInAccountId"] = account.S("AccountId");
			r["loggedInFacebookId"] = fid;
		}

		// Signs the device out of the account: its next sync without an account gets a guest account.
		[Script("core/logt")]
		static void Logout(Request q, Reply r)
		{
			Item account = q.Account;
			if (account != null && account.S("DeviceId") == q["did"])
				account.Set("DeviceId", null);
		}

		// The region the server finds the user in: here, the default region of the AppRegionMeta table.
		[Script("core/arms")]
		static void AppRegionMetaSync(Request q, Reply r)
		{
			Table regions = Tables.Open("AppRegionMeta", "AppRegionId");
			Item region = regions.Where(i => i.Yes("IsDefaultRegion") && i.Yes("IsActive")).FirstOrDefault() ?? regions.Where(i => i.Yes("IsActive")).FirstOrDefault();
			r["userRegionId"] = region == null ? "" : region.S("AppRegionId");
		}

		// Push subscription: subscribe=1 subscribes, filter=status only reads, neither unsubscribes.
		[Script("core/snoti")]
		static void NotiTable(Request q, Reply r)
		{
			Table subscriptions = Tables.Open("NotiSubscriptions", "AccountId");
			Item sub = subscriptions.Get(q.Aid);
			if (q["filter"] != "status")
			{
				sub = subscriptions.Put(new Item().Set("AccountId", q.Aid).Set("OneSignalId", q["onesigid"]).Set("OS", q["os"])
					.Set("AppRegionId", q["appregionid"]).Set("UserRegionId", q["userregionid"]).Set("Subscribe", q["subscribe"] == "1" ? "Yes" : "No"));
			}
			bool subscribed = sub != null && sub.Yes("Subscribe");
			r["subscribe"] = subscribed ? "Yes" : "No";
			r["isSub"] = subscribed ? "true" : "false";
			r["accountId"] = q.Aid;
			r["appregionid"] = sub == null ? q["appregionid"] : sub.S("AppRegionId");
			r["userregionid"] = sub == null ? q["userregionid"] : sub.S("UserRegionId");
		}

		// Weekly daily login (the week starts on Sunday): the n-th check-in of the week gets the reward Cn of
		// DailyLoginRewards (RewardId C0..C6, Type, Value); check-ins are kept in AccountDailyLogIns.
		[Script("core/dlck")]
		static void DailyCheckIn(Request q, Reply r)
		{
			Item account = q.Account;
			if (account == null)
			{
				r.Fail(404, "no account");
				return;
			}
			DateTime today = GameServer.Now.Date;
			DateTime start = today.AddDays(-(int)today.DayOfWeek);
			string todayText = Date(today);
			Table logins = Tables.Open("AccountDailyLogIns", "AccountId", "Date");
			Table rewards = Tables.Open("DailyLoginRewards", "RewardId");
			List<Item> week = logins.Sorted(logins.OfAccount(q.Aid).Where(i => string.CompareOrdinal(i.S("Date"), Date(start)) >= 0));
			bool justCheckedIn = !week.Any(i => i.S("Date") == todayText);
			if (justCheckedIn)
			{
				Item reward = rewards.Get("C" + week.Count);
				Item login = new Item().Set("AccountId", q.Aid).Set("Date", todayText).Set("DateIndex", (long)(today - start).TotalDays);
				if (reward != null)
				{
					login.Set("Type", reward.S("Type")).Set("Value", reward.N("Value"));
					r["modifyCurrencyType"] = reward.S("Type");
					r["modifyCurrencyValue"] = reward.N("Value");
					r["modifyCurrencyBalance"] = Wallet.Add(q.Aid, reward.S("Type"), reward.N("Value"));
				}
				week.Add(logins.Put(login));
			}
			Dictionary<string, object> board = new Dictionary<string, object>();
			Dictionary<string, object> done = new Dictionary<string, object>();
			for (int i = 0; i < 7; i++)
			{
				Item reward = rewards.Get("C" + i);
				if (reward != null)
				{
					board["C" + i + "_Type"] = reward.S("Type");
					board["C" + i + "_Value"] = reward.N("Value");
				}
				board["C" + i + "_Date"] = Date(start.AddDays(i));
				board["C" + i + "_DateIndex"] = i;
				if (i < week.Count && week[i].S("Type") != null)
				{
					done["S" + i + "_Type"] = week[i].S("Type");
					done["S" + i + "_Value"] = week[i].N("Value");
					done["S" + i + "_Date"] = week[i].S("Date");
					done["S" + i + "_DateIndex"] = week[i].N("DateIndex");
				}
			}
			r["thisWeekLoginRewards"] = board;
			r["thisWeekAccountLogIns"] = done;
			r["isJustCheckedInToday"] = justCheckedIn;
			r["date"] = todayText;
			r["weekIndex"] = (long)(start - new DateTime(1970, 1, 4)).TotalDays / 7;
			r["startdate"] = Date(start);
			r["enddate"] = Date(start.AddDays(6));
			r["timeRemain"] = Accounts.VipRemain(account);
		}

		// Board daily login: one reward a day in the order of DailyLoginBoard (Index "01".., Type, Value); after the
		// last one a new board starts. Check-ins are kept in AccountDailyRewards (Date, Board, Day).
		[Script("core/dlrw")]
		static void DailyCheckInNew(Request q, Reply r)
		{
			Item account = q.Account;
			if (account == null)
			{
				r.Fail(404, "no account");
				return;
			}
			string today = GameServer.Today;
			Table logins = Tables.Open("AccountDailyRewards", "AccountId", "Date");
			List<Item> rewards = Tables.Open("DailyLoginBoard", "Index").Sorted(Tables.Open("DailyLoginBoard", "Index").Items);
			Item last = logins.Sorted(logins.OfAccount(q.Aid)).LastOrDefault();
			bool justCheckedIn = last == null || last.S("Date") != today;
			Item login = last;
			if (justCheckedIn)
			{
				long boardIndex = last == null ? 1 : last.N("Board");
				long day = last == null ? 1 : last.N("Day") + 1;
				if (day > rewards.Count)
				{
					boardIndex++;
					day = 1;
				}
				login = logins.Put(new Item().Set("AccountId", q.Aid).Set("Date", today).Set("Board", boardIndex).Set("Day", day));
				Item reward = rewards.Count >= day ? rewards[(int)day - 1] : null;
				if (reward != null)
				{
					r["modifyCurrencyType"] = reward.S("Type");
					r["modifyCurrencyValue"] = reward.N("Value");
					r["modifyCurrencyBalance"] = Wallet.Add(q.Aid, reward.S("Type"), reward.N("Value"));
				}
			}
			r["isJustCheckedInToday"] = justCheckedIn;
			r["boardIndex"] = login.N("Board").ToString(CultureInfo.InvariantCulture);
			r["dayIndex"] = login.N("Day").ToString("00", CultureInfo.InvariantCulture);
			r["rewards"] = rewards.Select(i => new Dictionary<string, object> { { "Index", i.S("Index") }, { "Type", i.S("Type") }, { "Value", i.S("Value") } }).ToList();
			r["date"] = today;
			r["timeRemain"] = Accounts.VipRemain(account);
		}

		// Forgets the account's daily logins (the test centre's reset).
		[Script("api/resdlc")]
		static void DailyLoginReset(Request q, Reply r)
		{
			foreach (string name in new[] { "AccountDailyLogIns", "AccountDailyRewards" })
			{
				Table t = Tables.Get(name);
				if (t != null)
					t.Items.RemoveAll(i => i.S("AccountId") == q.Aid);
			}
		}

		// Where a stored file is: the URL of /files/<bucket>/<obj or filename>, which serves data/files/<bucket>/...
		// (404 when there is none); AES-encrypted plain text, no envelope.
		[Script("common/s3dlurl")]
		static void S3DownloadUrl(Request q, Reply r)
		{
			string path = q["bucket"] + "/" + (string.IsNullOrEmpty(q["obj"]) ? q["filename"] : q["obj"]);
			r.Raw(EncodeHelper.AES_encrypt(GameServer.BaseUrl + "/files/" + path));
		}

		static string Date(DateTime date)
		{
			return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}
	}
}
