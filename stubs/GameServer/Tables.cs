// Stand-in for the game server's database: DynamoDB-shaped tables held in memory, seeded from data/*.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	// A row: each attribute is a string (S), a number (N: long or double) or a string set (SS: List<string>).
	public class Item : Dictionary<string, object>
	{
		// The attribute as text (numbers in invariant form); null when absent.
		public string S(string attr)
		{
			object v;
			if (!TryGetValue(attr, out v))
				return null;
			if (v is List<string> list)
				return string.Join(",", list);
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public long N(string attr, long valueIfAbsent = 0)
		{
			double d;
			return double.TryParse(S(attr), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : valueIfAbsent;
		}

		public List<string> SS(string attr)
		{
			object v;
			if (!TryGetValue(attr, out v))
				return new List<string>();
			return v as List<string> ?? new List<string> { S(attr) };
		}

		public bool Yes(string attr)
		{
			return S(attr) == "Yes";
		}

		// string, number or a set of strings; null removes the attribute.
		public Item Set(string attr, object value)
		{
			if (value == null)
				Remove(attr);
			else if (value is string || value is long || value is double)
				this[attr] = value;
			else if (value is int || value is short || value is byte || value is bool)
				this[attr] = Convert.ToInt64(value);
			else if (value is float || value is decimal)
				this[attr] = Convert.ToDouble(value);
			else if (value is IEnumerable<string>)
				this[attr] = ((IEnumerable<string>)value).Distinct().ToList();
			else
				this[attr] = value.ToString();
			return this;
		}

		public Item Copy()
		{
			Item copy = new Item();
			foreach (KeyValuePair<string, object> a in this)
				copy[a.Key] = a.Value is List<string> list ? new List<string>(list) : a.Value;
			return copy;
		}

		// The DynamoDB form the client's DdbTable reads: {"Attr":{"S":"v"}}, {"Num":{"N":"5"}}, {"Multi":{"SS":[..]}}.
		public Dictionary<string, object> Ddb
		{
			get
			{
				Dictionary<string, object> ddb = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> a in this)
				{
					if (a.Value is List<string>)
						ddb[a.Key] = new Dictionary<string, object> { { "SS", a.Value } };
					else if (a.Value is string)
						ddb[a.Key] = new Dictionary<string, object> { { "S", a.Value } };
					else
						ddb[a.Key] = new Dictionary<string, object> { { "N", S(a.Key) } };
				}
				return ddb;
			}
		}

		public static List<Dictionary<string, object>> DdbList(IEnumerable<Item> items)
		{
			return items.Select(i => i.Ddb).ToList();
		}

		public static Item FromDdb(JObject json)
		{
			Item item = new Item();
			foreach (JProperty p in json.Properties())
			{
				JProperty typed = ((JObject)p.Value).Properties().First();
				if (typed.Name == "SS" || typed.Name == "NS")
					item[p.Name] = typed.Value.Select(v => (string)v).ToList();
				else if (typed.Name == "N")
				{
					string text = (string)typed.Value;
					long l;
					item[p.Name] = long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? (object)l : double.Parse(text, CultureInfo.InvariantCulture);
				}
				else
					item[p.Name] = (string)typed.Value;
			}
			return item;
		}
	}

	// A table: rows keyed by hash (and range) key. Its version is a hash of its rows (for an account table, of the
	// account's rows), so it changes whenever they do, also when a script changes a row in place.
	public class Table
	{
		public readonly string Name;
		public readonly string HashKey;
		public readonly string RangeKey;
		public readonly List<Item> Items = new List<Item>();

		public Table(string name, string hashKey, string rangeKey)
		{
			Name = name;
			HashKey = hashKey;
			RangeKey = rangeKey;
		}

		public string Version { get { return VersionOfRows(Items); } }

		public string VersionOf(string accountId)
		{
			return VersionOfRows(OfAccount(accountId));
		}

		string VersionOfRows(IEnumerable<Item> rows)
		{
			return EncodeHelper.Md5Hash(JsonConvert.SerializeObject(Sorted(rows).Select(i => new SortedDictionary<string, object>(i))), 12);
		}

		public Item Get(string hash, string range = null)
		{
			return Items.FirstOrDefault(i => i.S(HashKey) == hash && (RangeKey == null || i.S(RangeKey) == range));
		}

		public IEnumerable<Item> Where(Func<Item, bool> condition)
		{
			return Items.Where(condition).ToList();
		}

		public IEnumerable<Item> OfAccount(string accountId)
		{
			return Items.Where(i => i.S("AccountId") == accountId).ToList();
		}

		// Adds the row, or replaces the one with its keys.
		public Item Put(Item item)
		{
			Item old = Get(item.S(HashKey), RangeKey == null ? null : item.S(RangeKey));
			if (old != null)
				Items[Items.IndexOf(old)] = item;
			else
				Items.Add(item);
			return item;
		}

		public bool Delete(Item item)
		{
			return Items.Remove(item);
		}

		// The rows in key order, so that pages follow each other.
		public List<Item> Sorted(IEnumerable<Item> rows)
		{
			return rows.OrderBy(i => i.S(HashKey), StringComparer.Ordinal).ThenBy(i => RangeKey == null ? "" : i.S(RangeKey), StringComparer.Ordinal).ToList();
		}
	}

	public static class Tables
	{
		public static readonly Dictionary<string, Table> All = new Dictionary<string, Table>();

		public static Table Get(string name)
		{
			Table t;
			return All.TryGetValue(name, out t) ? t : null;
		}

		// The table, made empty with these keys if it does not exist yet.
		public static Table Open(string name, string hashKey, string rangeKey = null)
		{
			Table t = Get(name);
			if (t == null)
				All[name] = t = new Table(name, hashKey, rangeKey);
			return t;
		}

		public static string VersionOf(string name)
		{
			Table t = Get(name);
			return t == null ? "0" : t.Version;
		}

		internal static void LoadSeeds(string folder)
		{
			if (!Directory.Exists(folder))
				return;
			foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
			{
				foreach (JProperty p in JObject.Parse(File.ReadAllText(file)).Properties())
				{
					Table t = Open(p.Name, (string)p.Value["HashKey"], (string)p.Value["RangeKey"]);
					foreach (JObject row in p.Value["Items"] ?? new JArray())
						t.Put(Item.FromDdb(row));
				}
			}
		}
	}

	// The accounts ("Accounts": AccountId, DisplayName, Exp, DeviceId, TrustedDevices, FacebookId, VIPExpire (unix s), ...).
	public static class Accounts
	{
		public static Table Table { get { return Tables.Open("Accounts", "AccountId"); } }

		// VIP seconds left (the timeRemain of many answers).
		public static long VipRemain(Item account)
		{
			return account == null ? 0 : Math.Max(0, account.N("VIPExpire") - GameServer.UnixNow);
		}

		// A new account in the account pool that the caller's id names ("th:..." as ApplicationHelper.SubApplicationUniqueID
		// names a device's first account of the region).
		public static Item Create(string deviceId, string callerId)
		{
			string id = Guid.NewGuid().ToString("N").Substring(0, 16), aid = (callerId ?? "").Substring(0, (callerId ?? "").IndexOf(':') + 1) + id;
			Item account = Table.Put(new Item().Set("AccountId", aid).Set("DisplayName", "Player " + id.Substring(0, 4)).Set("Exp", 0L).Set("DeviceId", deviceId ?? ""));
			// a new account's currencies: the seed table StartingWallet (Type, Value)
			foreach (Item start in Tables.Open("StartingWallet", "Type").Items)
				Wallet.Add(aid, start.S("Type"), start.N("Value"));
			return account;
		}
	}

	// Each account's currencies and items by ConversionAttribute name (ThapCoin, ThapPoint, AutoPerfect-3, Egg-1, ...),
	// one row per account in "Wallets"; core/sync sends them as accountData.
	public static class Wallet
	{
		public static Table Table { get { return Tables.Open("Wallets", "AccountId"); } }

		public static Item Of(string accountId)
		{
			Item w = Table.Get(accountId);
			if (w == null)
				w = Table.Put(new Item().Set("AccountId", accountId));
			return w;
		}

		public static long Balance(string accountId, string type)
		{
			return Of(accountId).N(type);
		}

		// Adds (or with a negative amount spends) and answers the new balance.
		public static long Add(string accountId, string type, long amount)
		{
			Item w = Of(accountId);
			long balance = w.N(type) + amount;
			w.Set(type, balance);
			return balance;
		}
	}
}
