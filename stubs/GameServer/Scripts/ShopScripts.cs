// Stand-in for the game server's shop scripts: currency exchange (Conversions), buying songs and themes (Products -> Inventories), store
// receipts (IAP), serial codes (SerialCodes) and the test centre's VIP and theme resets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	static class ShopScripts
	{
		static Table Conversions { get { return Tables.Open("Conversions", "input_output_index"); } }
		static Table Products { get { return Tables.Open("Products", "ProductId"); } }
		static Table Inventories { get { return Tables.Open("Inventories", "AccountId", "ProductId"); } }

		// params: [{input, output, packageId, repeat, conversionLastUpdate}, ...]: all or none are applied.
		// Output "None" uses up one of the input item per repeat (a permanent item is not used up).
		// A permanent output is unlocked as -1; a VIP output adds its hours to the pass.
		[Script("core/ce")]
		static void CurrencyExchange(Request q, Reply r)
		{
			Item account = q.Account;
			JArray changes = string.IsNullOrEmpty(q["params"]) ? null : JArray.Parse(q["params"]);
			if (account == null || changes == null || changes.Count == 0)
			{
				r.Fail(400, "bad request");
				return;
			}
			Item wallet = Wallet.Of(q.Aid).Copy();
			long vipHours = 0;
			foreach (JObject change in changes)
			{
				string input = (string)change["input"];
				string output = (string)change["output"];
				long repeat = Math.Max(1, (long?)change["repeat"] ?? 1);
				if (output == "None")
				{
					if (IsPermanent(input) && wallet.N(input) < 0)
						continue;
					if (wallet.N(input) < repeat)
					{
						r.Fail(402, "not enough " + input);
						return;
					}
					wallet.Set(input, wallet.N(input) - repeat);
					continue;
				}
				Item conversion = Conversions.Get(input + "_" + output + "_" + (long?)change["packageId"]);
				if (conversion == null)
				{
					r.Fail(404, "no conversion " + input + "_" + output);
					return;
				}
				if ((string)change["conversionLastUpdate"] != conversion.S("LastUpdate"))
				{
					r.Fail(409, "conversion changed");
					r["resync"] = true;
					return;
				}
				string prefix = conversion.Yes("AndroidOverrideValue") ? "Android_" : "";
				long cost = conversion.N(prefix + "InputValue") * repeat;
				if (wallet.N(input) < cost)
				{
					r.Fail(402, "not enough " + input);
					return;
				}
				wallet.Set(input, wallet.N(input) - cost);
				long gain = conversion.N(prefix + "OutputValue") * repeat;
				if (output == "VIP")
				{
					vipHours += gain;
				}
				else if (conversion.Yes("IsPermanent"))
				{
					if (wallet.N(output) < 0)
					{
						r.Fail(403, "already unlocked " + output);
						return;
					}
					wallet.Set(output, -1L);
				}
				else
				{
					wallet.Set(output, wallet.N(output) + gain);
				}
			}
			Wallet.Table.Put(wallet);
			if (vipHours > 0)
				ExtendVip(account, vipHours * 3600);
			Dictionary<string, object> balances = new Dictionary<string, object>();
			foreach (JObject change in changes)
			{
				foreach (string type in new[] { (string)change["input"], (string)change["output"] })
				{
					if (type != "None" && type != "VIP")
						balances[type] = wallet.N(type);
				}
			}
			r["balances"] = balances;
			r["timeRemain"] = Accounts.VipRemain(account);
		}

		static bool IsPermanent(string item)
		{
			return Conversions.Items.Any(c => c.Yes("IsPermanent") && c.S("input_output_index").Split('_')[1] == item);
		}

		// Buys a song (ThapPoint) or a theme (its TC or TP price, less the share of its fragments owned) and adds it
		// to the account's Inventories; the client's expected price (extp or extc) must be the server's.
		[Script("core/pby")]
		static void ProductPurchase(Request q, Reply r)
		{
			Item account = q.Account;
			Item product = Products.Get(q["pid"]);
			if (account == null || product == null)
			{
				r.Fail(402, "no such product");
				return;
			}
			if (Inventories.Get(q.Aid, q["pid"]) != null)
			{
				r.Fail(403, "already owned");
				return;
			}
			string currency = null;
			long price = 0;
			if (product.S("ProductType") == "Level")
			{
				currency = "ThapPoint";
				price = product.N("PurchaseThapPoint");
			}
			else if (product.S("ProductType") == "Skin" && !product.Yes("Free"))
			{
				if (product.Yes("TC"))
				{
					currency = "ThapCoin";
					price = product.N("PurchaseThapCoin");
				}
				else if (product.Yes("TP"))
				{
					currency = "ThapPoint";
					price = product.N("PurchaseThapPoint");
				}
				long fragments = product.N("Fragments");
				if (fragments > 0)
				{
					// as the client reckons it (ThemeFragment.ThemeDiscount)
					float ratio = Math.Clamp((float)Wallet.Balance(q.Aid, "TF_" + q["pid"]) / (float)fragments, 0f, 1f);
					price -= (long)decimal.Ceiling((decimal)((int)price * ratio));
				}
			}
			if (currency == null || (price <= 0 && product.S("ProductType") == "Level"))
			{
				r.Fail(403, "not for sale");
				return;
			}
			if (q.Long(currency == "ThapCoin" ? "extc" : "extp", -1) != price)
			{
				r.Fail(407, "price changed");
				r["resync"] = true;
				return;
			}
			if (Wallet.Balance(q.Aid, currency) < price)
			{
				r.Fail(currency == "ThapCoin" ? 405 : 404, "not enough " + currency);
				return;
			}
			long balance = Wallet.Add(q.Aid, currency, -price);
			Item row = Inventories.Put(new Item().Set("AccountId", q.Aid).Set("ProductId", q["pid"])
				.Set("PurchaseMode", q["expc"] ?? "Purchase").Set("Price", price).Set("Currency", currency).Set("PurchaseDate", GameServer.Today));
			r["currentBalance"] = balance;
			r["typeBalance"] = currency;
			r["inventoryVersion"] = Inventories.VersionOf(q.Aid);
			r["playsVersion"] = Tables.Get("AccountPlays") == null ? "0" : Tables.Get("AccountPlays").VersionOf(q.Aid);
			r["playedDate"] = GameServer.Today;
			r["body"] = new Dictionary<string, object> { { "Item", row.Ddb } };
		}

		// A store receipt for a gem pack (core/redm, IAP rows with Active) or a VIP pass (core/revp, SubscriptionActive):
		// the purchase it holds must be of this transaction (rid) and product (iapid), paid, and not redeemed before.
		[Script("core/redm")]
		static void Redeem(Request q, Reply r)
		{
			RedeemReceipt(q, r, false);
		}

		[Script("core/revp")]
		static void RedeemVip(Request q, Reply r)
		{
			RedeemReceipt(q, r, true);
		}

		static void RedeemReceipt(Request q, Reply r, bool vip)
		{
			Item account = q.Account;
			Item iap = Tables.Open("IAP", "IAPId").Get(q["iapid"]);
			r["iapid"] = q["iapid"];
			if (account == null || iap == null || !iap.Yes(vip ? "SubscriptionActive" : "Active"))
			{
				r.Fail(610, "no such product");
				return;
			}
			if (!IsReceiptOf(q, q["rid"], q["iapid"]))
			{
				r["invalidReceipt"] = true;
				r.Fail(611, "invalid receipt");
				return;
			}
			Table redeems = Tables.Open("Redeems", "TransactionId");
			Item done = redeems.Get(q["rid"]);
			if (done != null)
			{
				if (done.S("AccountId") != q.Aid)
				{
					r["redundantRedeem"] = true;
					r.Fail(612, "receipt already redeemed");
					return;
				}
				r["redundantRedeem"] = true;
				r["notNeedRestore"] = true;
				r["currentThapPoint"] = Wallet.Balance(q.Aid, "ThapPoint");
				r["timeRemain"] = Accounts.VipRemain(account);
				return;
			}
			redeems.Put(new Item().Set("TransactionId", q["rid"]).Set("AccountId", q.Aid).Set("IAPId", q["iapid"]).Set("Date", GameServer.Today));
			if (vip)
			{
				long days = iap.N("VIPTime");
				ExtendVip(account, days * 24 * 3600);
				r["extensionDays"] = days;
			}
			else
			{
				long before = Wallet.Balance(q.Aid, "ThapPoint");
				long gain = iap.N("ThappointTotal");
				r["currentThapPoint"] = before;
				r["gainThapPoint"] = gain;
				r["newThapPoint"] = Wallet.Add(q.Aid, "ThapPoint", gain);
			}
			r["timeRemain"] = Accounts.VipRemain(account);
		}

		// Google Play: the purchase data (oj) names the order and product and is paid (purchaseState 0), and the developer
		// payload names the account. App Store: the receipt (rcpt, base64 JSON) names the transaction and product.
		static bool IsReceiptOf(Request q, string transactionId, string productId)
		{
			try
			{
				if (!string.IsNullOrEmpty(q["oj"]))
				{
					JObject purchase = JObject.Parse(q["oj"]);
					return (string)purchase["orderId"] == transactionId && (string)purchase["productId"] == productId
						&& (long?)purchase["purchaseState"] == 0 && (q["dp"] ?? "").StartsWith(q.Aid + "_");
				}
				JObject receipt = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(q["rcpt"] ?? "")));
				return (string)receipt["transaction_id"] == transactionId && (string)receipt["product_id"] == productId;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// A code of SerialCodes (Serial, Type Coins|Gems|VIP (days)|Skin (product id), Value), once per account.
		[Script("core/srl")]
		static void SerialSubmit(Request q, Reply r)
		{
			Item account = q.Account;
			Item code = Tables.Open("SerialCodes", "Serial").Get((q["srl"] ?? "").Trim().ToUpperInvariant());
			Table used = Tables.Open("AccountSerials", "AccountId", "Serial");
			if (account == null || code == null)
			{
				r.Fail(701, "invalid serial");
				r["serialErrorMessage"] = "This serial code is not valid.";
				return;
			}
			if (used.Get(q.Aid, code.S("Serial")) != null)
			{
				r.Fail(702, "serial used");
				r["serialErrorMessage"] = "This serial code has already been used.";
				return;
			}
			string type = code.S("Type");
			string value = code.S("Value");
			string got;
			if (type == "Coins" || type == "Gems")
			{
				Wallet.Add(q.Aid, type == "Coins" ? "ThapCoin" : "ThapPoint", code.N("Value"));
				got = value + " " + type;
			}
			else if (type == "VIP")
			{
				ExtendVip(account, code.N("Value") * 24 * 3600);
				got = "VIP " + value + " days";
			}
			else if (type == "Skin" && Products.Get(value) != null)
			{
				Inventories.Put(new Item().Set("AccountId", q.Aid).Set("ProductId", value).Set("PurchaseMode", "Serial").Set("PurchaseDate", GameServer.Today));
				got = Products.Get(value).S("DisplayName");
			}
			else
			{
				r.Fail(703, "bad serial reward");
				r["serialErrorMessage"] = "This serial code cannot be used.";
				return;
			}
			used.Put(new Item().Set("AccountId", q.Aid).Set("Serial", code.S("Serial")).Set("Date", GameServer.Today));
			r["serialSuccessMessage"] = "You received " + got + ".";
			r["type"] = type;
			r["value"] = type == "Skin" ? (object)value : code.N("Value");
		}

		// Test centre: ends the account's VIP pass.
		[Script("api/resvip")]
		static void VipForceExpire(Request q, Reply r)
		{
			Item account = q.Account;
			if (account == null)
			{
				r.Fail(404, "no account");
				return;
			}
			account.Set("VIPExpire", GameServer.UnixNow);
		}

		// Test centre: forgets the account's bought themes and theme fragments.
		[Script("api/resinv")]
		static void ThemeShopReset(Request q, Reply r)
		{
			Inventories.Items.RemoveAll(i => i.S("AccountId") == q.Aid && Products.Get(i.S("ProductId")) != null && Products.Get(i.S("ProductId")).S("ProductType") == "Skin");
			Item wallet = Wallet.Of(q.Aid);
			foreach (string key in wallet.Keys.Where(k => k.StartsWith("TF_")).ToList())
				wallet.Remove(key);
		}

		static void ExtendVip(Item account, long seconds)
		{
			account.Set("VIPExpire", Math.Max(account.N("VIPExpire"), GameServer.UnixNow) + seconds);
		}
	}
}
