// Stand-in for the game server's scripts of guardians, eggs and gacha, the post-song reward spin, achievements and incentive activities.
// Seeds (data/Guardians.json): Guardians (GuardianId, Name, ParentId, Rarity, InstrumentId, EvolveExp, EvolveStardust,
// ReleaseStardust, MaxLevel, Chance, ExclusiveTo, Ability_<level>_<type>), RandomRewards (RewardId, Type, Value,
// Weight), RandomRewardSpins (SpinIndex, Type, Value: the price of each respin), IncentActivity (IncentActivityId,
// IsActive, Reward, RewardValue, CooldownHours, CustomConfig1/2) and the GameVars HatchExp (a song's egg exp) and IncubationExpEgg-<type>.
// A theme's incubating egg is kept on its Inventories row (IncubatingEgg, HatchExp).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	static class GuardiansScripts
	{
		const int MaxGuardiansPerTheme = 8;
		static readonly Random random = new Random();

		internal static Table Guardians { get { return Tables.Open("Guardians", "GuardianId"); } }
		static Table AccountGuardians { get { return Tables.Open("AccountGuardians", "AccountId", "GuardianInstanceId"); } }

		// One of the rows, drawn by their Weight (or Chance) attribute; null when there are none.
		internal static Item Draw(List<Item> rows, string weightAttribute)
		{
			double total = rows.Sum(i => Weight(i, weightAttribute));
			double pick = random.NextDouble() * total;
			foreach (Item row in rows)
			{
				pick -= Weight(row, weightAttribute);
				if (pick < 0)
					return row;
			}
			return rows.LastOrDefault();
		}

		static double Weight(Item row, string attribute)
		{
			double w;
			return double.TryParse(row.S(attribute), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out w) ? w : 1;
		}

		// Grants a currency, or VIP hours; answers the new balance (VIP: the seconds left).
		static long Grant(string accountId, string type, long value)
		{
			if (type != "VIP")
				return Wallet.Add(accountId, type, value);
			Item account = Accounts.Table.Get(accountId);
			account.Set("VIPExpire", Math.Max(account.N("VIPExpire"), GameServer.UnixNow) + value * 3600);
			return Accounts.VipRemain(account);
		}

		// A guardian's level by its exp: its EvolveExp spread over levels 1 to MaxLevel, as the client reads it.
		internal static long Level(Item instance)
		{
			Item guardian = Guardians.Get(instance.S("GuardianId")) ?? new Item();
			long perLevel = guardian.N("MaxLevel") > 1 ? guardian.N("EvolveExp") / (guardian.N("MaxLevel") - 1) : 0;
			return perLevel > 0 ? Math.Min(guardian.N("MaxLevel"), 1 + instance.N("Exp") / perLevel) : 1;
		}

		// A guardian's exp after a gain: it stops at its EvolveExp (its max level), where it can evolve.
		internal static long ExpAfter(Item instance, long gain)
		{
			Item guardian = Guardians.Get(instance.S("GuardianId")) ?? new Item();
			return Math.Max(instance.N("Exp"), Math.Min(instance.N("Exp") + gain, guardian.N("EvolveExp")));
		}

		static Item Instance(Request q, Reply r)
		{
			Item instance = AccountGuardians.Get(q.Aid, q["gdinstid"]);
			if (instance == null)
				r.Fail(404, "no such guardian");
			return instance;
		}

		// Evolve: a guardian at its full exp becomes one of its children (drawn by Chance) for its EvolveStardust.
		[Script("core/gev")]
		static void Evolve(Request q, Reply r)
		{
			Item instance = Instance(q, r);
			if (instance == null)
				return;
			Item guardian = Guardians.Get(instance.S("GuardianId")) ?? new Item();
			List<Item> children = Guardians.Where(g => g.S("ParentId") != null && g.S("ParentId") == guardian.S("GuardianId")).ToList();
			long cost = guardian.N("EvolveStardust");
			if (children.Count == 0)
				r.Fail(409, "no evolution");
			else if (instance.N("Exp") < guardian.N("EvolveExp"))
				r.Fail(409, "level not max");
			else if (Wallet.Balance(q.Aid, "Stardust") < cost)
				r.Fail(402, "not enough stardust");
			if (!(bool)r["ok"])
				return;
			r["balanceType"] = "Stardust";
			r["balanceValue"] = Wallet.Add(q.Aid, "Stardust", -cost);
			instance.Set("GuardianId", Draw(children, "Chance").S("GuardianId")).Set("Exp", 0L).Set("Level", 1L).Set("LastUpdated", GameServer.UnixNow);
			r["ddbItem"] = instance.Ddb;
			r["accountGuardiansVersion"] = AccountGuardians.VersionOf(q.Aid);
		}

		// Incubate an egg in a theme that has none: the egg is spent and the theme gathers exp to hatch it.
		[Script("core/gric")]
		static void ReIncubate(Request q, Reply r)
		{
			string egg = q["egg"];
			Table inventories = Tables.Open("Inventories", "AccountId", "ProductId");
			Item theme = inventories.Get(q.Aid, q["themeid"]) ?? new Item().Set("AccountId", q.Aid).Set("ProductId", q["themeid"]);
			if (!string.IsNullOrEmpty(theme.S("IncubatingEgg")))
			{
				r.Fail(409, "already incubating");
				return;
			}
			if (Wallet.Balance(q.Aid, egg) < 1)
			{
				r.Fail(402, "no egg");
				return;
			}
			r["balanceType"] = egg;
			r["balanceValue"] = Wallet.Add(q.Aid, egg, -1);
			inventories.Put(theme.Set("IncubatingEgg", egg).Set("HatchExp", 0L));
			r["ddbItem"] = theme.Ddb;
			r["inventoryVersion"] = inventories.VersionOf(q.Aid);
		}

		// Release: the guardian leaves for its ReleaseStardust.
		[Script("core/grl")]
		static void Release(Request q, Reply r)
		{
			Item instance = Instance(q, r);
			if (instance == null)
				return;
			Item guardian = Guardians.Get(instance.S("GuardianId"));
			long received = guardian == null ? 0 : guardian.N("ReleaseStardust");
			AccountGuardians.Delete(instance);
			r["balanceType"] = "Stardust";
			r["balanceValue"] = Wallet.Add(q.Aid, "Stardust", received);
			r["balanceReceived"] = received;
			r["releasedGuardianInstanceId"] = instance.S("GuardianInstanceId");
			r["releasedAccountId"] = q.Aid;
			r["accountGuardiansVersion"] = AccountGuardians.VersionOf(q.Aid);
		}

		// Summon with a ticket Gacha-<min>o<max>: a first-form guardian of that rarity (the theme's exclusive ones
		// included), drawn by Chance, joins the theme.
		[Script("core/gsm")]
		static void Summon(Request q, Reply r)
		{
			string gacha = q["gachaType"] ?? "";
			string[] range = gacha.Replace("Gacha-", "").Split('o');
			long min, max;
			if (range.Length != 2 || !long.TryParse(range[0], out min) || !long.TryParse(range[1], out max))
			{
				r.Fail(400, "bad gacha type");
				return;
			}
			string themeId = q["themeid"];
			List<Item> candidates = Guardians.Where(g => string.IsNullOrEmpty(g.S("ParentId")) && g.N("Rarity") >= min && g.N("Rarity") <= max
				&& (string.IsNullOrEmpty(g.S("ExclusiveTo")) || g.S("ExclusiveTo") == themeId)).ToList();
			if (Wallet.Balance(q.Aid, gacha) < 1)
				r.Fail(402, "no gacha ticket");
			else if (AccountGuardians.OfAccount(q.Aid).Count(i => i.S("HostingThemeId") == themeId) >= MaxGuardiansPerTheme)
				r.Fail(409, "theme full");
			else if (candidates.Count == 0)
				r.Fail(404, "no guardian of that rarity");
			if (!(bool)r["ok"])
				return;
			r["balanceType"] = gacha;
			r["balanceValue"] = Wallet.Add(q.Aid, gacha, -1);
			Item instance = AccountGuardians.Put(new Item().Set("AccountId", q.Aid).Set("GuardianInstanceId", Guid.NewGuid().ToString("N").Substring(0, 12))
				.Set("GuardianId", Draw(candidates, "Chance").S("GuardianId")).Set("Exp", 0L).Set("Level", 1L)
				.Set("HostingThemeId", themeId).Set("LastUpdated", GameServer.UnixNow));
			r["guardianInstanceId"] = instance.S("GuardianInstanceId");
			r["guardianId"] = instance.S("GuardianId");
			r["themeId"] = themeId;
			r["ddbItem"] = instance.Ddb;
			r["accountGuardiansVersion"] = AccountGuardians.VersionOf(q.Aid);
		}

		// The reward spin of a play (prid): spin 0 is free, each respin costs its RandomRewardSpins price. Every
		// reward is shown, one is drawn by Weight and granted.
		[Script("core/rdrw2")]
		static void RandomReward(Request q, Reply r)
		{
			Table plays = Tables.Open("RandomRewardPlays", "PlayRequestId");
			Table spins = Tables.Open("RandomRewardSpins", "SpinIndex");
			Item play = plays.Get(q["prid"]) ?? new Item().Set("PlayRequestId", q["prid"]).Set("AccountId", q.Aid).Set("Spins", 0L);
			long spinIndex = q.Long("spid");
			if (spinIndex != play.N("Spins") || (spinIndex > 0 && spins.Get(spinIndex.ToString()) == null))
			{
				r.Fail(409, "no such spin");
				return;
			}
			if (spinIndex > 0)
			{
				Item price = spins.Get(spinIndex.ToString());
				if (Wallet.Balance(q.Aid, price.S("Type")) < price.N("Value"))
				{
					r.Fail(402, "not enough " + price.S("Type"));
					return;
				}
				r["previousSpin"] = new Dictionary<string, object> { { "balanceType", price.S("Type") }, { "balanceValue", Wallet.Add(q.Aid, price.S("Type"), -price.N("Value")) }, { "spinIndex", spinIndex } };
			}
			List<Item> rewards = Tables.Open("RandomRewards", "RewardId").Sorted(Tables.Open("RandomRewards", "RewardId").Items);
			Item won = Draw(rewards, "Weight");
			List<Dictionary<string, object>> shown = new List<Dictionary<string, object>>();
			foreach (Item reward in rewards)
			{
				Dictionary<string, object> entry = new Dictionary<string, object> { { "Type", reward.S("Type") }, { "Value", reward.N("Value") }, { "Get", reward == won } };
				if (reward == won)
				{
					entry["balance"] = reward.S("Type") == "VIP" ? 0 : Wallet.Balance(q.Aid, reward.S("Type"));
					long granted = Grant(q.Aid, reward.S("Type"), reward.N("Value"));
					if (reward.S("Type") == "VIP")
						r["vipTimeRemain"] = granted;
				}
				shown.Add(entry);
			}
			r["randomReward"] = shown;
			Item next = spins.Get((spinIndex + 1).ToString());
			if (next != null)
				r["nextSpin"] = new Dictionary<string, object> { { "Type", next.S("Type") }, { "Value", next.N("Value") }, { "spinIndex", spinIndex + 1 } };
			plays.Put(play.Set("Spins", spinIndex + 1).Set("LastType", won.S("Type")).Set("LastValue", won.N("Value")).Set("Doubled", "No"));
		}

		// Doubles the last reward of a play, once.
		[Script("core/dbrw")]
		static void DoubleReward(Request q, Reply r)
		{
			Item play = Tables.Open("RandomRewardPlays", "PlayRequestId").Get(q["prid"]);
			if (play == null || play.S("AccountId") != q.Aid || play.Yes("Doubled"))
			{
				r.Fail(409, "nothing to double");
				return;
			}
			play.Set("Doubled", "Yes");
			r["modifyCurrencyType"] = play.S("LastType");
			r["modifyCurrencyValue"] = play.N("LastValue");
			r["modifyCurrencyBalance"] = Grant(q.Aid, play.S("LastType"), play.N("LastValue"));
		}

		// Completes an achievement (abid) for the account (as aaid), once, and grants its Rewards.
		[Script("core/achc")]
		static void AchievementComplete(Request q, Reply r)
		{
			Table done = Tables.Open("AccountAchievements", "AccountId", "AccountAchievementId");
			Item achievement = Tables.Open("Achievements", "AchievementId").Get(q["abid"]);
			Item record = done.Get(q.Aid, q["aaid"]);
			if (achievement == null)
				r.Fail(404, "no such achievement");
			else if (record != null && record.Yes("IsCompleted"))
				r.Fail(409, "already completed");
			if (!(bool)r["ok"])
				return;
			Dictionary<string, object> balances = new Dictionary<string, object>();
			foreach (JObject reward in JArray.Parse(achievement.S("Rewards") ?? "[]"))
				balances[(string)reward["type"]] = Grant(q.Aid, (string)reward["type"], (long)reward["value"]);
			record = done.Put(new Item().Set("AccountId", q.Aid).Set("AccountAchievementId", q["aaid"]).Set("AchievementId", q["abid"])
				.Set("IsCompleted", "Yes").Set("CompletedDate", GameServer.Today));
			r["balances"] = balances;
			r["ddbItem"] = record.Ddb;
			r["achievementsVersion"] = done.VersionOf(q.Aid);
		}

		// Claims an active incentive's reward once its cooldown since the last claim has passed.
		[Script("core/inav")]
		static void IncentActivityReward(Request q, Reply r)
		{
			Item activity = Tables.Open("IncentActivity", "IncentActivityId").Get(q["iaid"]);
			Table records = Tables.Open("AccountIncentActivity", "AccountId", "IncentActivityId_Scope");
			Item record = records.Get(q.Aid, q["iaid"]) ?? new Item().Set("AccountId", q.Aid).Set("IncentActivityId_Scope", q["iaid"]);
			if (activity == null || !activity.Yes("IsActive"))
				r.Fail(404, "no such activity");
			else if (!string.IsNullOrEmpty(record.S("LastTimestamp")) && record.N("LastTimestamp") + activity.N("CooldownHours") * 3600 > GameServer.UnixNow)
				r.Fail(429, "not yet");
			if (!(bool)r["ok"])
				return;
			long balance = Grant(q.Aid, activity.S("Reward"), activity.N("RewardValue"));
			if (activity.S("Reward") == "VIP")
				r["vipTimeRemain"] = balance;
			else
			{
				r["balanceType"] = activity.S("Reward");
				r["balanceValue"] = balance;
			}
			records.Put(record.Set("LastTimestamp", GameServer.UnixNow));
			r["ddbItem"] = record.Ddb;
			r["incentActivityVersion"] = records.VersionOf(q.Aid);
		}

		// The test centre's reset of the free-VIP ads: the activity can be claimed again.
		[Script("api/resact")]
		static void IncentAdsFreeReset(Request q, Reply r)
		{
			Table records = Tables.Open("AccountIncentActivity", "AccountId", "IncentActivityId_Scope");
			Item record = records.Get(q.Aid, "IncentAdsDailyFreeVIP");
			if (record != null)
				records.Put(record.Set("LastTimestamp", ""));
		}
	}
}
