using UnityEngine;

/// <summary>
/// Every member is static, so callers use the class name directly. Each method builds and records
/// its objects within the call and keeps nothing between calls.
/// </summary>
public sealed class MeldaniaAnalyticsTagManager {
	/* THEME */

	public static void TrackEventThemeView (string themeName)
	{
		// The theme name fills the third string slot under a fixed "Theme"/"Click" pair, so clicks
		// on different themes differ only by that label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent("Theme", "Click", themeName);
		MeldaniaAnalytics.RecordEvent(eventTrack);
	}

	public static void TrackScreenThemeViewWithCategory(string themeName, ThemeCategory currentCategory)
	{
		// String concatenation turns the enum into its name, and a null themeName concatenates as
		// empty text. For example, category A and theme T give the screen "Theme_View_A_T".
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Theme_View_" + currentCategory + "_" + themeName);
		MeldaniaAnalytics.RecordScreen(screen);
	}

	public static void TrackEventThemeCategory(ThemeCategory currentCategory)
	{
		// Concatenating with an empty string converts the enum into its name, so the category can
		// go into a string slot.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme", "View Category", "" + currentCategory);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventGemCoinSpentTheme (string gemOrCoin, string themeName, long price)
	{
		// gemOrCoin is used as the first argument, so coin spending and gem spending land under
		// different categories. The price is always sent here, even when it is zero. Callers
		// without a price use TrackEventGemCoinSpentThemeNoPrice instead.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent(gemOrCoin, "Spent", "Theme_" + themeName, price);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventGemCoinSpentThemeNoPrice (string gemOrCoin, string themeName)
	{
		// This produces the same "_NoValue" label shape that the other methods use when they have
		// no positive amount, but it never carries a value.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent(gemOrCoin, "Spent", "Theme_" + themeName + "_NoValue");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventThemePurchasedCategory(ThemeCategory themeCategory, string gemOrCoin, string themeName)
	{
		// The second argument joins category and currency. For example, category A and "Coin" give
		// "A_Coin", with the theme name as the label and no value.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme Purchased Category", themeCategory + "_" + gemOrCoin, themeName);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventThemePurchasedCategory(ThemeCategory themeCategory, string gemOrCoin, string themeName, long price)
	{
		// This sends the same three strings as the overload above, plus price as the value. The
		// price is sent even when it is zero or negative, because this method does not check the
		// amount.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme Purchased Category", themeCategory + "_" + gemOrCoin, themeName, price);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventThemePurchaseCost(string gemOrCoin, string themeName) {
		// The currency is folded into the second argument, so "Gem" becomes "Purchase_Gem" under
		// the "Theme" category.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent("Theme", "Purchase_" + gemOrCoin, themeName);
		MeldaniaAnalytics.RecordEvent(eventTrack);
	}

	public static void TrackEventThemePurchaseCost(string gemOrCoin, string themeName, long price)
	{
		// This is identical to the overload above, with the price added as the value and no
		// positive check.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent("Theme", "Purchase_" + gemOrCoin, themeName, price);
		MeldaniaAnalytics.RecordEvent(eventTrack);
	}

	public static void TrackScreenThemePurchased(string themeName, ThemeCategory currentCategory)
	{
		// The screen path puts the theme first and the category second, separated by slashes.
		// TrackScreenThemeViewWithCategory uses the reverse order, with underscores.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Theme Purchase/" + themeName + "/" + currentCategory);
		MeldaniaAnalytics.RecordScreen(screen);
	}

	/* ACHIEVEMENT */

	public static void TrackEventAchievementCoinPrize (long value = 0)
	{
		// Only a strictly positive value is sent. The default of 0 and any negative number take
		// the else branch, so a caller that omits the argument always records "Prizes_NoValue".
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "Prizes", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);

		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "Prizes_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventAchievementGemPrize (long value = 0)
	{
		// This mirrors the coin prize method, using the "Gem" category and the same positive-only
		// rule.
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Prizes", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);

		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Prizes_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	/* INCENTAD */

	public static void TrackEventIncentAdPrize (IncentAdGetRewardResponse r)
	{
		// The amount is read once here and drives the positive check below. The stardust branch
		// reads it again straight from the response.
		long value = r.rewardAmountReceived;
		
		string place = string.Empty;
		bool isTF = false;

		// The conversion key picks the category string. The checks run in this order: ThapCoin,
		// ThapPoint, TF, then Stardust. Any other key falls through to the "Neither Gem Or Coin"
		// category.
		if (r.conversionAttribute.conversionKey == ConversionKey.ThapCoin) {
			place = "Coin";
		} else if (r.conversionAttribute.conversionKey == ConversionKey.ThapPoint) {
			place = "Gem";
		} else if (r.conversionAttribute.conversionKey == ConversionKey.TF) {
			place = "Theme Fragment";
			// This flag records the TF case so the product name can be appended after the chain,
			// without repeating the lookup inside it.
			isTF = true;
		} else if (r.conversionAttribute.conversionKey == ConversionKey.Stardust) {
			// Stardust leaves through TrackEventStardust with action "received" and location
			// "incent ad", and the early return skips the "Earned" event below. That path always
			// sends the amount, even zero, and also adds a Difficulty dimension.
			TrackEventStardust("received", "incent ad", (long)r.rewardAmountReceived);
			return;
		} else {
			place = "Neither Gem Or Coin";
		}

		// The action string becomes the third argument of the event, and the later steps can
		// extend it.
		string action = "IncentAd";

		if (isTF) {
			// For theme fragments, the product name that ProductsTable gives for the reward's
			// productId is appended. For example, name P gives "IncentAd_P".
			action += "_" + ProductsTable.Instance.GetName(r.conversionAttribute.productId);
		}

		// A positive amount is sent as the value. Otherwise "_NoValue" is appended after any
		// product suffix, for example "IncentAd_P_NoValue", and no value is sent.
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (place, "Earned", action, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);

		} else {
			action += "_NoValue";
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (place, "Earned", action);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
		
	}

	/* SPENT */

	[System.Obsolete]
	public static void TrackEventGemCoinSpent (EasyShopItem item, long value)
	{
		// This is the obsolete EasyShopItem overload, and its logic matches the ShopItemNewUI
		// overload line for line. A change to one needs the same change in the other to keep the
		// labels consistent.
		string place = string.Empty;
		string item2 = string.Empty;

		// Only the ThapCoin and ThapPoint input keys set place. Any other key leaves place as an
		// empty string, which is then sent as the category.
		if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin) {
			place = "Coin";
		} else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint) {
			place = "Gem";
		}

		// The label is whatever the conversion output's ToString returns.
		item2 = item.conversion.Output.ToString ();

		// A positive value goes out with the event. Zero or negative appends "_NoValue" to the
		// output label and drops the value.
		if (value > 0)
		{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (place, "Spent", item2, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} 
		else 
		{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (place, "Spent", item2 + "_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
		
	}

	/// <summary>
	/// This overload is for the newer shop item type and applies the same input-key mapping and
	/// "_NoValue" rule as the obsolete one.
	/// </summary>
	public static void TrackEventGemCoinSpent (ShopItemNewUI item, long value)
	{
		string place = string.Empty;
		string item2 = string.Empty;
		
		// As in the other overload, a key that is neither coin nor point leaves the category
		// empty.
		if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin) {
			place = "Coin";
		} else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint) {
			place = "Gem";
		}
		
		item2 = item.conversion.Output.ToString ();
		
		if (value > 0)
		{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (place, "Spent", item2, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} 
		else 
		{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (place, "Spent", item2 + "_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
		
	}

	/// <summary>
	/// The label is the name of the item type enum under a fixed "Coin" category. A non-positive
	/// value turns it into "&lt;type&gt;_NoValue".
	/// </summary>
	public static void TrackEventInGameCoinSpent (long value, PreGameItemMeta i)
	{
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Spent", i.itemType.ToString (), value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}else{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Spent", i.itemType.ToString () + "_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	/// <summary>
	/// The label joins item type, currency and location. For example, type T at location L gives
	/// "T_Coin_L" with a value, or "T_Coin_NoValue_L" without one. Here "_NoValue" goes before the
	/// location, not at the end.
	/// </summary>
	public static void TrackEventInGameItemPurchaseCoin(long value, PreGameItemMeta i, string location)
	{
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", i.itemType.ToString () + "_Coin_" + location, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}else{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", i.itemType.ToString () + "_Coin_NoValue_" + location);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	/// <summary>
	/// This matches TrackEventInGameCoinSpent, with the category set to "Gem".
	/// </summary>
	public static void TrackEventInGameGemSpent (long value, PreGameItemMeta i)
	{
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Spent", i.itemType.ToString (), value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}else{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Spent", i.itemType.ToString () + "_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	/// <summary>
	/// This matches the coin purchase method, with "Gem" in the label. For example, it gives
	/// "T_Gem_L" or "T_Gem_NoValue_L".
	/// </summary>
	public static void TrackEventInGameItemPurchaseGem(long value, PreGameItemMeta i, string location)
	{
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", i.itemType.ToString () + "_Gem_" + location, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}else{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", i.itemType.ToString () + "_Gem_NoValue_" + location);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}


	[System.Obsolete]
	public static void TrackEventItemPurchase (EasyShopItem item, long value, string location)
	{
		// The obsolete EasyShopItem variant of the item purchase record. It maps the input key to
		// the currency exactly as TrackEventGemCoinSpent does.
		string place = string.Empty;
		string item2 = string.Empty;
		
		if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin) {
			place = "Coin";
		} else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint) {
			place = "Gem";
		}

		item2 = item.conversion.Output.ToString ();

		if (value > 0)
		{
			// The label is output, currency and location joined by underscores. For example, O,
			// Gem and L give "O_Gem_L". An unmatched key leaves the currency empty, which gives
			// "O__L".
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", item2 + "_" + place + "_" + location, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} 
		else 
		{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", item2 + "_" + place + "_NoValue_" + location);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
		
	}

	/// <summary>
	/// This overload for the newer shop item type builds the same label as the obsolete overload.
	/// </summary>
	public static void TrackEventItemPurchase (ShopItemNewUI item, long value, string location)
	{
		string place = string.Empty;
		string item2 = string.Empty;
		
		if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin) {
			place = "Coin";
		} else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint) {
			place = "Gem";
		}
		
		item2 = item.conversion.Output.ToString ();
		
		if (value > 0)
		{
			// With a positive value, the label is "<output>_<currency>_<location>". Otherwise
			// "_NoValue" is inserted before the location, as in "O_Coin_NoValue_L".
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", item2 + "_" + place + "_" + location, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} 
		else 
		{
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Item", "Purchase", item2 + "_" + place + "_NoValue_" + location);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
		
	}



	/* DAILY LOGIN */

	[System.Obsolete]
	public static void TrackEventDailyLoginRewardVIP (long value)
	{
		// The VIP days earned from daily login follow the usual positive-or-"_NoValue" rule, with
		// "Days" as the label.
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Earned", "Days", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Earned", "Days_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventDailyLoginRewardCoin (long value)
	{
		if (value > 0) {
			// A positive daily-login coin reward is sent with its amount. Otherwise the label
			// becomes "DailyLogin_NoValue".
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "DailyLogin", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "DailyLogin_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventDailyLoginRewardGem (long value)
	{
		if (value > 0) {
			// This is the gem counterpart of the coin daily-login method.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "DailyLogin", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "DailyLogin_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventDailyLoginRewardThemeFragment (string label, long value)
	{
		if (value > 0) {
			// The caller's label is prefixed with "DailyLogin_". For example, F gives
			// "DailyLogin_F".
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme Fragment", "Earned", "DailyLogin_" + label, value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			// Unlike the coin and gem variants, this "_NoValue" branch still passes value. A zero
			// or negative amount is therefore sent alongside the "_NoValue" label.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme Fragment", "Earned", "DailyLogin_" + label + "_NoValue",value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}
    
	/* VIP */
	public static void TrackEventGemSpentVIP (long value)
	{
		if (value > 0) {
			// Gem spending on VIP uses "VIP" as the label, or "VIP_NoValue" when the amount is not
			// positive.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Spent", "VIP", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Spent", "VIP_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventVIPPurchaseDays(long days)
	{
		// The number of days is always sent as the value, with no positive check and no "_NoValue"
		// variant.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Purchase", "Days", days);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

    
	/* Gem in Gold Panda */
	public static void TrackEventGemToCoin(long value) {
		if (value > 0) {
			// Gems converted to coins are recorded as gem spending, labelled "GemToCoin", with the
			// usual "_NoValue" fallback.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Spent", "GemToCoin", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Spent", "GemToCoin_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}
    
    /* PURCHASE COIN */

	public static void TrackEventCoinEarnedAmout(long value) {
		// The purchased coin amount is always sent, whatever its sign.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "Purchased", value);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventScreenFreeVIPAd (AdNetworkType ad, IncentAdsFreeVIP incentAdsFreeVIP)
	{
		// Two events and one screen are built. The second event's action embeds
		// SignalMaximumIndex, so an index of 3 gives "Ad Loop 3". Both events carry the ad
		// network's enum name as the label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Ad Click", ad.ToString());
		MeldaniaAnalyticsEvent eventTrack2 = new MeldaniaAnalyticsEvent ("VIP", "Ad Loop " + incentAdsFreeVIP.SignalMaximumIndex, ad.ToString());
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Free VIP ad clicked");
		
		// Recording order is click event, loop event, then the screen.
		MeldaniaAnalytics.RecordEvent (eventTrack);
		MeldaniaAnalytics.RecordEvent (eventTrack2);
		MeldaniaAnalytics.RecordScreen (screen);
	}
	
	public static void TrackEventVIPAdFreeDayOrHour (IncentAdsFreeVIP incentAdsFreeVIP)
	{
		// value starts at 0 and only takes Reward.Value when that is positive. A zero or negative
		// reward therefore ends in the "Days_NoValue" branch.
		long value = 0;

		if (incentAdsFreeVIP.Reward.Value > 0) {
			value = incentAdsFreeVIP.Reward.Value;
		}

		if (value > 0) {
			// The value is split into whole days and leftover hours. For example, 50 gives 2 days
			// and 2 hours, and both events are recorded. 48 gives only a 2-day event, and 5 gives
			// only a 5-hour event.
			long valueHours = value % 24;
			long valueDays = value / 24;

			// An event is recorded only for a non-zero part, so an exact multiple of 24 produces
			// no "Hours" event.
			if (valueHours > 0) {
				MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Ad Free", "Hours", valueHours);
				MeldaniaAnalytics.RecordEvent (eventTrack);
			}

			if (valueDays > 0) {
				MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Ad Free", "Days", valueDays);
				MeldaniaAnalytics.RecordEvent (eventTrack);
			}

		} else {
			// When there is no positive reward, one "Days_NoValue" event is recorded, whatever the
			// unit.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Ad Free", "Days_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	/* IAP */
	public static void TrackEventIOSGemAndIAPReceipt(RedeemResponse s) {

		// An invalid receipt skips every product event and only records the invalid-receipt event.
		// A valid receipt always ends with the valid-receipt event, whatever the product type.
		if (!s.invalidReceipt) {
			// IsThapPoint is checked before IsVIP. An id that both checks accept is therefore
			// recorded only as a gem purchase.
			if (IAPTable.Instance.IsThapPoint(s.iapid)) {

				// The total arrives as a string. A null or empty string leaves value at 0, which
				// leads to "Purchased_NoValue".
				string thappointTotal = IAPTable.Instance.GetThappointTotal (s.iapid);
				
				long value = 0;
				
				if (!string.IsNullOrEmpty (thappointTotal)) {
					// Convert.ToInt64 throws on text that is not a whole number or that overflows
					// a long. When it throws, no later record in this method is made, including
					// the valid-receipt event.
					value = System.Convert.ToInt64 (thappointTotal);
				}
				
				if (value > 0) {
					MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Purchased", value);
					MeldaniaAnalytics.RecordEvent (eventTrack);
					
				} else {
					MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Purchased_NoValue");
					MeldaniaAnalytics.RecordEvent (eventTrack);
				}
			} else if (IAPTable.Instance.IsVIP(s.iapid)) {
				// A VIP purchase carries the IAP name as its label and no value.
				MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Purchased", IAPTable.Instance.GetName(s.iapid));
				MeldaniaAnalytics.RecordEvent (eventTrack);
			}
			// "iOS" is passed as the platform, which becomes the second argument of the receipt
			// event.
			TrackEventReceiptValid ("iOS");
		} else {
			TrackEventReceiptInvalid("iOS");
		}
	}

	/// <summary>
	/// The Android handler has the same gem branch as the iOS one but no VIP branch. A valid VIP
	/// receipt here records only the valid-receipt event.
	/// </summary>
	public static void TrackEventAndroidGemAndIAPReceipt(RedeemResponse s) {
		
		if (!s.invalidReceipt) {
			if (IAPTable.Instance.IsThapPoint(s.iapid)) {

				string thappointTotal = IAPTable.Instance.GetThappointTotal (s.iapid);
				
				long value = 0;
				
				// As on iOS, an empty total means value 0, and text that cannot be parsed makes
				// Convert.ToInt64 throw.
				if (!string.IsNullOrEmpty (thappointTotal)) {
					value = System.Convert.ToInt64 (thappointTotal);
				}
				
				if (value > 0) {
					MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Purchased", value);
					MeldaniaAnalytics.RecordEvent (eventTrack);
					
				} else {
					MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Purchased_NoValue");
					MeldaniaAnalytics.RecordEvent (eventTrack);
				}
			}
			// "Android" is passed as the platform for the receipt event.
			TrackEventReceiptValid ("Android");
		} else {
			TrackEventReceiptInvalid("Android");
		}
	}

	public static void TrackEventYoutubeQualityChange (string youtubeQuality) {
		// The chosen quality string is the label under the "Video"/"In-Game Change" pair.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Video", "In-Game Change", youtubeQuality);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventThemeUsed (GamePlayParameters parameters) {
		//this is productId
		string productId = parameters.assets.SkinProductId;
		// The display name is looked up before the empty check, so GetDisplayName also receives an
		// empty or null id. In that case its result is discarded and "Default" is sent instead.
		string displayName = ProductsTable.Instance.GetDisplayName(productId);
		// The label is "Default" when no skin product is set, and otherwise the product's display
		// name.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme", "Selected", (string.IsNullOrEmpty(productId) ? "Default" : displayName));
		MeldaniaAnalytics.RecordEvent (eventTrack);
        
	}

	public static void TrackScreenThemeUsed (GamePlayParameters parameters, string songName) {
		string productId = parameters.assets.SkinProductId;
		string displayName = ProductsTable.Instance.GetDisplayName(productId);

		// The screen path is "Theme Used/<theme or Default>/<song>". It uses the same Default rule
		// as TrackEventThemeUsed.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Theme Used/"
		                                                         + (string.IsNullOrEmpty(productId) ? "Default" : displayName)
		                                                         + "/" 
		                                                         + songName);
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackEventScreenGameplayVideo (string songName) {
		// The song name is the second argument. The label is the key of the quality the player is
		// eligible for. It comes from the preferred quality in Options, resolved by
		// YoutubeQualityPreset.Get, then passed through VIPPrivilege.GetEligibleYoutubeQuality.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Song Played Resolution", songName
		                                                                 , VIPPrivilege.GetEligibleYoutubeQuality(YoutubeQualityPreset.Get(Options.PreferredYoutubeQuality)).key);
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);

		// The screen repeats the same song and quality key, joined by slashes. The quality chain
		// is evaluated a second time here, with the same inputs.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Song Played Resolution/" + songName
		                                                         + "/" + VIPPrivilege.GetEligibleYoutubeQuality(YoutubeQualityPreset.Get(Options.PreferredYoutubeQuality)).key);
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackEventPreviewVideoClick(string videoId) {
		// The preview video methods share the "Preview Video" category and the videoId label, and
		// differ only in the action: Click, Pause, Resume, Play or Play_Cache.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Preview Video", "Click", videoId);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventPreviewVideoPause(string videoId) {
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Preview Video", "Pause", videoId);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventPreviewVideoResume(string videoId) {
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Preview Video", "Resume", videoId);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventPreviewVideoPlay(string videoId) {
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Preview Video", "Play", videoId);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventPreviewVideoPlayCache(string videoId) {
		// "Play_Cache" is a separate action from "Play", so the two are counted apart.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Preview Video", "Play_Cache", videoId);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventSongRewardCoin (long value) {
		// The song name is resolved once from TheGame.LevelId before branching. Both branches then
		// attach the same Difficulty, Song and SongTab dimensions.
		string song = ProductsTable.Instance.GetName(TheGame.LevelId);

		if (value > 0) {
			// A positive coin reward is sent with its amount and the label "Song".
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "Song", value);
			eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
			eventTrack.AddDimension("Song", song);
			eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			// With no positive amount, the label becomes "Song_NoValue" and the value is omitted,
			// but the three dimensions are still attached.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "Song_NoValue");
			eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
			eventTrack.AddDimension("Song", song);
			eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventSongRewardGem (long value) {
		// This has the same structure as the coin song reward, with the "Gem" category.
		string song = ProductsTable.Instance.GetName(TheGame.LevelId);
		
		if (value > 0) {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Song", value);
			eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
			eventTrack.AddDimension("Song", song);
			eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Song_NoValue");
			eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
			eventTrack.AddDimension("Song", song);
			eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventSongRewardThemeFragment (string label, long value) {
		string song = ProductsTable.Instance.GetName(TheGame.LevelId);

		if (value > 0) {
			// The caller's label is prefixed with "Song_". For example, F gives "Song_F", and the
			// three song dimensions follow.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme Fragment", "Earned", "Song_" + label, value);
			eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
			eventTrack.AddDimension("Song", song);
			eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			// As with the daily-login fragment method, this "_NoValue" branch still passes value,
			// so a zero or negative amount travels with it.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme Fragment", "Earned", "Song_" + label + "_NoValue",value);
			eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
			eventTrack.AddDimension("Song", song);
			eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	/* SERIAL CODE */
	public static void TrackEventSerialCoin (long value) {
		if (value > 0) {
			// A positive coin amount from a serial code is sent under the "Serial" label.
			// Otherwise the label is "Serial_NoValue".
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "Serial", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Coin", "Earned", "Serial_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}
	
	public static void TrackEventSerialGem (long value) {
		
		if (value > 0) {
			// This is the gem counterpart of TrackEventSerialCoin.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Serial", value);
			MeldaniaAnalytics.RecordEvent (eventTrack);
		} else {
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Gem", "Earned", "Serial_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}

	public static void TrackEventSerialVIP (long value) {
		if (value > 0) {
			// This uses the same hours-and-days split as the ad-free VIP reward. For example, 25
			// gives 1 day and 1 hour, and 24 gives only a 1-day event.
			long valueHours = value % 24;
			long valueDays = value / 24;

			if (valueHours > 0) {
				MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Serial", "Hours", valueHours);
				MeldaniaAnalytics.RecordEvent (eventTrack);
			}
			
			if (valueDays > 0) {
				MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Serial", "Days", valueDays);
				MeldaniaAnalytics.RecordEvent (eventTrack);
			}
		} else {
			// A non-positive serial VIP value gives a single "Days_NoValue" event.
			MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP", "Serial", "Days_NoValue");
			MeldaniaAnalytics.RecordEvent (eventTrack);
		}
	}
	
	public static void TrackEventSerialTheme (string themeName) {
		// The theme name is the label, with no value.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme", "Serial", themeName);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	//free vip
	public static void TrackEventScreenFreeVIPAd ()
	{
		// This overload takes no parameters and uses a different category from the two-parameter
		// TrackEventScreenFreeVIPAd. Its event has only two strings.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Song Selection Screen VIP Small Button", "Clicked");
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Free VIP button in Song Selection Screen clicked");
		
		MeldaniaAnalytics.RecordEvent (eventTrack);
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackScreenVIPInfo (string location)
	{
		// Two screens are recorded: the generic "VIP Info" and one that embeds the location. For
		// example, X gives "VIP_X".
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("VIP Info");
		MeldaniaAnalyticsScreen screen2 = new MeldaniaAnalyticsScreen("VIP_" + location);
		
		MeldaniaAnalytics.RecordScreen (screen);
		MeldaniaAnalytics.RecordScreen (screen2);
	}
	
	public static void TrackEventScreenVIPInfoCancel ()
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP Info", "Click cancel");
		// Application.loadedLevelName gives the name of the Unity scene that is loaded at call
		// time. That name becomes the second event's action and part of the screen name.
		MeldaniaAnalyticsEvent eventTrack2 = new MeldaniaAnalyticsEvent ("VIP Info", Application.loadedLevelName, "Cancel");
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("VIP_" + Application.loadedLevelName + "_Cancel");
		
		// Recording order is the generic click event, the scene screen, then the scene event.
		MeldaniaAnalytics.RecordEvent (eventTrack);
		MeldaniaAnalytics.RecordScreen (screen);
		MeldaniaAnalytics.RecordEvent (eventTrack2);
	}
	
	public static void TrackEventScreenVIPInfoGet ()
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("VIP Info", "Click get free VIP");
		// This has the same three-record shape as the cancel method, with "GetFreeVIP" in place of
		// "Cancel".
		MeldaniaAnalyticsEvent eventTrack2 = new MeldaniaAnalyticsEvent ("VIP Info", Application.loadedLevelName, "GetFreeVIP");
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("VIP_" + Application.loadedLevelName + "_GetFreeVIP");
		
		MeldaniaAnalytics.RecordEvent (eventTrack);
		MeldaniaAnalytics.RecordScreen (screen);
		MeldaniaAnalytics.RecordEvent (eventTrack2);
	}

	/* PRIVACY POLICY */

	public static void TrackEventChangeRegionConfirm () {
		// The confirm and cancel methods share the "Region"/"Press button" pair and differ only by
		// label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Region", "Press button", "Confirm change");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventChangeRegionCancel () {
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Region", "Press button", "Cancel change");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventSelectedRegion (string regionCode) {
		// The region code is sent as given, as the label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Region", "Selected", regionCode);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventSkipYoutube () {
		// The skip event has no label and no dimensions.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("SongSession", "Skip intro");
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}

	public static void TrackEventTopMenuTheme ()
	{
		// "Top Menu"/"Shop" with the label "Theme" separates theme shop opens from item shop
		// opens, which use the label "Item" in TrackEventTopMenuShop.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Top Menu", "Shop", "Theme");
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}

	public static void TrackEventTopMenuSongRequest ()
	{
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Top Menu", "song request");
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}

	public static void TrackEventChangeLanguageButton ()
	{
		// Opening the language option and actually changing the language are separate events under
		// the "Language" category.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Language", "Option button", "Clicked");
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}
	
	public static void TrackEventChangeLanguage (string newLang)
	{
		// The new language code is the label.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Language", "Change", newLang);
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}

	/* VIP * AND * ADS */
	
	
	public static void TrackEventVIPNoAd(){
		
		// The label is the current scene name. The event carries Difficulty, the song name from
		// TheGame.LevelId, and the play type.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("VIP", "Show No-VIP Ad",Application.loadedLevelName);
		eventTrackVideo.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrackVideo.AddDimension("Song", ProductsTable.Instance.GetName(TheGame.LevelId));
		eventTrackVideo.AddDimension("PlayType", TheGame.PlayType);
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}
	
	public static void TrackScreenVIPNoAd(){

		// The scene name is embedded in the screen name, and the same three dimensions as the
		// event are attached.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("No-VIP Ad Screen " + Application.loadedLevelName);
		screen.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		screen.AddDimension("Song", ProductsTable.Instance.GetName(TheGame.LevelId));
		screen.AddDimension("PlayType", TheGame.PlayType);
		MeldaniaAnalytics.RecordScreen (screen);
	}
	
	public static void TrackScreenMobileDataWarning(){
		
		// The screen carries the difficulty, song and play type of the pending game.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Mobile data warning screen");
		screen.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		screen.AddDimension("Song", ProductsTable.Instance.GetName(TheGame.LevelId));
		screen.AddDimension("PlayType", TheGame.PlayType);
		
		MeldaniaAnalytics.RecordScreen (screen);
	}
	
	public static void TrackEventMobileDataWarning(){
		// The three mobile-data warning events share the category and action and differ only by
		// label: show, confirm play or cancel play.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Warning message", "Mobile data warning","Show warning message");
		eventTrackVideo.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrackVideo.AddDimension("Song", ProductsTable.Instance.GetName(TheGame.LevelId));
		eventTrackVideo.AddDimension("PlayType", TheGame.PlayType);
		
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}
	
	public static void TrackEventMobileDataWarningConfirm(){
		// Confirm uses the same dimensions as the show event, so the two can be compared per song.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Warning message", "Mobile data warning","Confirm play");
		eventTrackVideo.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrackVideo.AddDimension("Song", ProductsTable.Instance.GetName(TheGame.LevelId));
		eventTrackVideo.AddDimension("PlayType", TheGame.PlayType);
		
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}
	
	public static void TrackEventMobileDataWarningCancel(){
		
		// Cancel uses the same dimensions.
		MeldaniaAnalyticsEvent eventTrackVideo = new MeldaniaAnalyticsEvent ("Warning message", "Mobile data warning","Cancel play");
		eventTrackVideo.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrackVideo.AddDimension("Song", ProductsTable.Instance.GetName(TheGame.LevelId));
		eventTrackVideo.AddDimension("PlayType", TheGame.PlayType);
		
		MeldaniaAnalytics.RecordEvent (eventTrackVideo);
	}
	
	
	/* GAMEPLAY */
	public static void TrackEventAchievementUnlocked (string achievementId)
	{
		// This uses the two-string RecordEvent overload, passing the achievement id directly
		// without building an event object.
		MeldaniaAnalytics.RecordEvent("AchievementUnlocked", achievementId);
	}
	
	public static void TrackEventAdNetwork (AdNetworkType adNetworkType, AdLocation location) {
		// The action is "Show_" followed by the enum name of the ad network. The ad location enum
		// name goes in as a dimension.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("AdNetwork","Show_" + adNetworkType.ToString());
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("AdLocation", location.ToString());
		
		MeldaniaAnalytics.RecordEvent(eventTrack);
	}
	
	public static void TrackEventIncentAd (string action, string adnetwork, AdNetworkSession incentAdSession, AdLocation location)
	{
		// The caller's action string becomes the second argument under the "IncentAd" category.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("IncentAd", action);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));

		// A non-empty network name from the caller wins. Otherwise the session's active network
		// type is used. If the session or its active network is null, the literal "NULL" is used,
		// so the AdNetwork dimension is always filled.
		if (string.IsNullOrEmpty (adnetwork)) {
			if (incentAdSession != null && incentAdSession.ActiveNetwork != null) {
				adnetwork = incentAdSession.ActiveNetwork.AdNetworkType.ToString ();
			}else{
				adnetwork = "NULL";
			}
		}

		eventTrack.AddDimension ("AdNetwork", adnetwork);
		eventTrack.AddDimension("AdLocation", location.ToString());
		
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventIncentAdLocation (AdNetworkType adNetworkType) {
		// The current scene name is folded into the action, for example "Video_<scene>", and the
		// network enum name is the label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("IncentAd","Video_" + Application.loadedLevelName, adNetworkType.ToString());
		MeldaniaAnalytics.RecordEvent(eventTrack);
	}
	
	public static void TrackEventDailyLogin (int checkInDay)
	{
		// The check-in day is appended to "Day ", so 3 gives "Day 3".
		MeldaniaAnalytics.RecordEvent("DailyLogin", "Day " + checkInDay);
	}
    
	public static void TrackEventEasyShopType (EasyShopType shopType, string action, string shopItem = null)
	{
		// The category is "EasyShop_" plus the generic menu name from EasyShopHelper. shopItem is
		// passed as the label even when it is null.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (
			"EasyShop_" + EasyShopHelper.GetShopMenuGenericName (shopType), action, shopItem);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		
		// The Song dimension, using the display name, is added only when a level id is set, so
		// calls made outside a song omit it.
		if (!string.IsNullOrEmpty(TheGame.LevelId)) {
			eventTrack.AddDimension("Song", ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		}
		// The ShopItem dimension is added only for a non-empty item, and it repeats the label.
		if (!string.IsNullOrEmpty(shopItem)) {
			eventTrack.AddDimension("ShopItem", shopItem);
		}
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackScreenEasyShopType (EasyShopType shopType, string shopItem = null)
	{
		// This screen counterpart uses the same name prefix and the same conditional Song and
		// ShopItem dimensions as TrackEventEasyShopType.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen ("EasyShop_" + EasyShopHelper.GetShopMenuGenericName (shopType));
		screen.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		if (!string.IsNullOrEmpty(TheGame.LevelId)) {
			screen.AddDimension("Song", ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		}
		if (!string.IsNullOrEmpty(shopItem)) {
			screen.AddDimension("ShopItem", shopItem);
		}
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackScreenPlayPerSong(string songName)
	{
		// The screen name is "Gameplay_" plus the song name passed in, with only a Difficulty
		// dimension.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Gameplay_" + songName);
		screen.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordScreen (screen);
	}
	
	public static void TrackEventSongSessionPauseAction (string action)
	{
		// The action is "Pause_" plus the caller's action. Song uses the display name, not
		// GetName.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("SongSession", "Pause_" + action);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		eventTrack.AddDimension("PlayType", TheGame.PlayType);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSyncStart ()
	{
		// The AppSession and Facebook events here use the two-string RecordEvent overload, with no
		// label and no dimensions.
		MeldaniaAnalytics.RecordEvent("AppSession", "SyncStart");
	}
	
	public static void TrackEventSyncSuccess ()
	{
		MeldaniaAnalytics.RecordEvent("AppSession", "SyncSuccess");
	}
	
	public static void TrackEventAppRestart ()
	{
		MeldaniaAnalytics.RecordEvent("AppSession", "Restart");
	}
	
	public static void TrackEventAppLaunch ()
	{
		MeldaniaAnalytics.RecordEvent("AppSession", "Launch");
	}
	
	public static void TrackEventSyncFail ()
	{
		MeldaniaAnalytics.RecordEvent("AppSession", "SyncFail");
	}
	
	public static void TrackEventSyncRetry ()
	{
		MeldaniaAnalytics.RecordEvent("AppSession", "SyncRetry");
	}
	
	public static void TrackEventFacebookSuggestionShow ()
	{
		// The suggestion show, accept and cancel events share the "Facebook" category.
		MeldaniaAnalytics.RecordEvent("Facebook", "SuggestShow");
	}
	
	public static void TrackEventFacebookSuggestionAccept ()
	{
		MeldaniaAnalytics.RecordEvent("Facebook", "SuggestAcceptClick");
	}
	
	public static void TrackEventFacebookSuggestionCancel ()
	{
		MeldaniaAnalytics.RecordEvent("Facebook", "SuggestCancelClick");
	}
	
	public static void TrackEventHomeEasyButton ()
	{
		// The easy and hard home buttons share the category and action and differ only by label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Home Difficulty Button", "Clicked", "Easy");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventHomeHardButton ()
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Home Difficulty Button", "Clicked", "Hard");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSongSessionSummary (string action)
	{
		// The action is "Summary_" plus the caller's action, with Difficulty, display-name Song
		// and PlayType.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("SongSession", "Summary_" + action);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		eventTrack.AddDimension("PlayType", TheGame.PlayType);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSongGrade (string songName, Rank grade)
	{
		// This is recorded as a screen, not an event. Its name is "GamePlay_<song>_<grade enum
		// name>", with a capital P, unlike the "Gameplay_" prefix in TrackScreenPlayPerSong.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("GamePlay_" + songName + "_" + grade);
		MeldaniaAnalytics.RecordScreen (screen);
	}
	
	public static void TrackEventFacebookSignIn ()
	{
		// The sign-in, success, fail and sign-out events use the two-string overload under
		// "Facebook".
		MeldaniaAnalytics.RecordEvent("Facebook", "SignIn");
	}
	
	public static void TrackEventFacebookSignInSucess ()
	{
		MeldaniaAnalytics.RecordEvent("Facebook", "SignInSuccess");
	}
	
	public static void TrackEventFacebookSignInFail ()
	{
		MeldaniaAnalytics.RecordEvent("Facebook", "SignInFail");
	}
	
	public static void TrackEventFacebookSignOut ()
	{
		MeldaniaAnalytics.RecordEvent("Facebook", "SignOut");
	}
	
	public static void TrackEventTopMenuShop ()
	{
		// The label "Item" here, against "Theme" in TrackEventTopMenuTheme, separates the two shop
		// entry points.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Top Menu", "Shop", "Item");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventTopMenuTrophy ()
	{
		// The trophy entry sits under the "Profile" action of the top menu.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Top Menu", "Profile", "Trophy");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventTopMenuSetting ()
	{
		// The settings click has no label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Top Menu", "Setting");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventPreGamePlayButton (string songName, string playType)
	{
		// The play type is folded into the action. The Difficulty dimension here is
		// TheGame.Difficulty.ToString(), not GetDifficultyName, so its text can differ from the
		// Difficulty dimension set by the other methods.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("PreGame", "Click Play " + playType);
		eventTrack.AddDimension("Song", songName);
		eventTrack.AddDimension("Difficulty", TheGame.Difficulty.ToString());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventRandomRewardAction (string action)
	{
		// The action is "RandomReward_" plus the caller's action, with the same three dimensions
		// as the pause and summary events.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("SongSession", "RandomReward_" + action);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		eventTrack.AddDimension("PlayType", TheGame.PlayType);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	//THIS IS MAIN BUTTON "PLAY" CLICK TO PLAY IN SONG SELECTION/ALBUM
	public static void TrackEventSongSessionPlay (string songName, string playType)
	{
		// Song and PlayType come from the arguments here, not from TheGame, so they match whatever
		// the song selection screen passes.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("SongSession", "Play");
		eventTrack.AddDimension("Song", songName);
		eventTrack.AddDimension("PlayType", playType);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventScreenSongSessionSummary (float accuracy)
	{
		// The score rank is computed from accuracy by HitEval.EvalRecord.GetRank. It is computed
		// again for the screen, with the same input, so both records carry the same rank.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("SongSession", "SubmitScore");
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", ProductsTable.Instance.GetDisplayName(TheGame.LevelId));
		eventTrack.AddDimension("PlayType", TheGame.PlayType);
		eventTrack.AddDimension("ScoreRank", HitEval.EvalRecord.GetRank(accuracy).ToString());
		MeldaniaAnalytics.RecordEvent (eventTrack);
		
		// The "\\" escape puts a single backslash in the screen name, which becomes "Song
		// Summary\<display name>".
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen ("Song Summary\\" + ProductsTable.Instance.GetDisplayName (TheGame.LevelId));
		screen.AddDimension("ScoreRank", HitEval.EvalRecord.GetRank(accuracy).ToString());
		screen.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		screen.AddDimension("PlayType", TheGame.PlayType);
		MeldaniaAnalytics.RecordScreen (screen);

	}
	
	
	public static void TrackEventAdAfterEndGameQuit (int incentSuccessCount)
	{
		// The count of successful incentive ads is sent as label text, so 2 becomes "2", not a
		// numeric value.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("SongSession", "Watch ad after end game", incentSuccessCount.ToString());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackScreenAdAfterEndGameQuit ()
	{
		// The screen is recorded with a fixed name and no dimensions.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("AdAfterEndGame Quit");
		MeldaniaAnalytics.RecordScreen (screen);
	}
	
	//Tutorial
	public static void TrackEventTutorialStart (TutorialType tutorialType)
	{
		// The enum name is joined with " Start", and TrackEventTutorialEnd uses " End", so each
		// tutorial type gets its own pair of actions.
		MeldaniaAnalytics.RecordEvent("Tutorial", tutorialType + " Start");
	}
	
	public static void TrackEventTutorialEnd (TutorialType tutorialType)
	{
		MeldaniaAnalytics.RecordEvent("Tutorial", tutorialType + " End");
	}
	
	public static void TrackEventTutorial1stSuggest ()
	{
		// The first-suggestion funnel has three steps under "Tutorial": suggest, accept and skip.
		MeldaniaAnalytics.RecordEvent("Tutorial", "1st Suggest");
	}
	
	public static void TrackEventTutorial1stAccept ()
	{
		MeldaniaAnalytics.RecordEvent("Tutorial", "1st Accept");
	}
	
	public static void TrackEventTutorial1stSkip ()
	{
		MeldaniaAnalytics.RecordEvent("Tutorial", "1st Skip");
	}

	public static void TrackScreenPatch ()
	{
		// The patch screen is recorded under a fixed name.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Patch Screen");
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackScreenSplashScreenMeldania ()
	{
		// Each splash screen variant records a fixed screen name with no dimensions.
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Meldania Splash Screen");
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackScreenSplashScreenTormevanMeldania ()
	{
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Tormevan & Meldania Splash Screen");
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackScreenSplashScreenRALVETOMeldania ()
	{
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("RALVETO & Meldania Splash Screen");
		MeldaniaAnalytics.RecordScreen (screen);
	}

	public static void TrackScreenSplashScreenWifi ()
	{
		MeldaniaAnalyticsScreen screen = new MeldaniaAnalyticsScreen("Wifi Alert Splash Screen");
		MeldaniaAnalytics.RecordScreen (screen);
	}
	
	public static void TrackEventAchievementRecieved (string location)
	{
		// The three achievement reward choices share the category and differ in action, with the
		// location as the label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Achievement Reward", "Recieved", location);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventAchievementRecieveLater (string location)
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Achievement Reward", "Recieve later", location);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventAchievementIgnoreFuture (string location)
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Achievement Reward", "Ignore", location);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	
	public static void TrackEventTopMenuSupport (string supportDestination)
	{
		// The support destination is the label under "Top Menu"/"Support".
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Top Menu", "Support", supportDestination);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventClickSongInfo (string songName)
	{
		// The song name is the label of the "Song info"/"Show" event.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Song info", "Show", songName);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventEasyShopChangeTab (EasyShopType shopType)
	{
		// This label is the raw enum name of the shop type, whereas TrackEventEasyShopType uses
		// EasyShopHelper's generic name.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Shop", "Change Tab", shopType.ToString ());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventReceiptValid (string platform)
	{
		// The platform string becomes the action, so iOS and Android receipts are counted apart
		// under "IAP".
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("IAP", platform, "Receipt Valid");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventReceiptInvalid (string platform)
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("IAP", platform, "Receipt Invalid");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* SUBSCRIBE */
	
	public static void TrackEventSubscribeClick ()
	{
		// The subscribe button click has no label. The process outcome and the popup responses
		// follow as separate events.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Subscribe", "Button clicked");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSubscribeSuccess ()
	{
		// Success and failure share the "Subscribe process" action and differ by label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Subscribe", "Subscribe process", "Success");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSubscribeFail ()
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Subscribe", "Subscribe process", "Failed");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventPopupSubscribeShow ()
	{
		// The popup events share the "Popup noti" action and are labelled Show, Confirm or Cancel.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Subscribe", "Popup noti", "Show");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventPopupSubscribeConfirm ()
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Subscribe", "Popup noti", "Confirm");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventPopupSubscribeCancel ()
	{
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Subscribe", "Popup noti", "Cancel");
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackScreenPreGameDialog (string songName)
	{
		// A null or empty song name is replaced with "NoName", so the screen is never named just
		// "PreGame_".
		if (string.IsNullOrEmpty (songName)) {
			songName = "NoName";
		}
		MeldaniaAnalyticsScreen preGameScreen = new MeldaniaAnalyticsScreen("PreGame_" + songName);
		MeldaniaAnalytics.RecordScreen(preGameScreen);
	}
	
	/* PUSH REQUIREMENT */
	
	public static void TrackEventRequireLike (string action, string facebookPageName)
	{
		// The caller's action and the page name fill the second and third arguments.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Prerequisite Facebook like", action, facebookPageName);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventRequireAppReview (string action)
	{
		// The app review prerequisite records only the caller's action.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Prerequisite app review", action);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* SONG SELECTION */
	public static void TrackEventSongSelectionScreen (string action)
	{
		// This overload has no song. It sends only Difficulty and the current SongTab.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song selection", action);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSongSelectionScreen (string action, string productId)
	{
		// The name is looked up from the productId argument, not from TheGame.LevelId. It serves
		// as both label and Song dimension.
		string song = ProductsTable.Instance.GetName(productId);
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song selection", action, song);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventChangeSongTab (string songTab)
	{
		// The new tab is passed as both label and SongTab dimension, not read from
		// SongFilterTabManager, so the dimension shows the tab being switched to.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song selection", "change tab", songTab);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("SongTab", songTab);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSongSelectionViewMore (string action, string filterName)
	{
		// The filter name is the label, with Difficulty and the current tab.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song selection", action, filterName);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* IN GAME */
	public static void TrackEventPreGame (string action)
	{
		// The song from TheGame.LevelId is both label and Song dimension for any pregame action.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("pregame", action, song);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventPreGameChangeDiff (string action)
	{
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		// The difficulty name is read once and used as both label and Difficulty dimension, so
		// both show the difficulty current at call time.
		string mode = GameModeKeys.GetDifficultyName(TheGame.Difficulty);
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("pregame", action, mode);
		eventTrack.AddDimension("Difficulty", mode);
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventPreGameChangeSpeed (string speed)
	{
		// The speed string is the label, with the usual song, difficulty and tab dimensions.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("pregame", "change speed", speed);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventPreGameVideoResoution (string youtubeQuality)
	{
		// The chosen quality string is the label, with the same three dimensions as the speed
		// change.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);

		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("pregame", "change video resolution", youtubeQuality);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* SKIN */
	public static void TrackEventTheme (string action, string themeName)
	{
		// Theme actions carry only a Difficulty dimension.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme", action, themeName);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventTheme (string action, string themeName, long value, string currency)
	{
		// This overload adds the amount as the value and the currency as a dimension. The value is
		// sent without a positive check.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("Theme", action, themeName, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Currency", currency);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* LINE */
	
	public static void TrackEventAutoScreenShare (string action)
	{
		// The song name is both label and Song dimension of the auto screenshot event.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("auto screenshot", action, song);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* FACEBOOK */
	public static void TrackEventSummaryFBShare ()
	{
		// The label is the current scene name, and the Song dimension is set but no SongTab.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("facebook", "share", Application.loadedLevelName);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* RATE SONG */
	
	public static void TrackEventRateSong (long score)
	{
		// The rating score is the value, and the song is both label and dimension.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);;
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song rating", "rate", song, score);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* RANDOM REWARD */
	
	public static void TrackEventRandomReward (string action, string rewardName, long amount)
	{
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		// The amount is always sent, with the reward name as label and the song context as
		// dimensions.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("randomreward", action, rewardName, amount);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	/* GUARDIAN */
	
	public static void TrackEventGuardian (string action, string guardianName)
	{
		// Guardian actions outside a song carry only Difficulty.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("guardian", action, guardianName);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventUseGuardian (string action, string guardianName)
	{
		// This variant adds the song and tab, for guardian use during a song.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("guardian", action, guardianName);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventGuardian (string action, string guardianName, long value)
	{
		// This overload adds a value, with Difficulty as the only dimension.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("guardian", action, guardianName, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventGuardianExp (string action, string guardianName, long value)
	{
		// The experience amount is the value, with the song context attached.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("guardian", action, guardianName, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventGuardianExp (string action, string guardianName)
	{
		// The same experience record without a value.
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("guardian", action, guardianName);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventRandomRewardGuardian (string guardianName, long value)
	{
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		// This records under the "theme fragment" category with action "random reward fragment"
		// and the guardian name as the label, not under "guardian".
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("theme fragment", "random reward fragment", guardianName, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	/* SONG SUMMARY */
	public static void TrackEventSongSummary (string action, string label)
	{
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		// The caller's label is used as given, while the song still appears as a dimension.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song summary", action, label);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	public static void TrackEventSongSummary (string action)
	{
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		// This overload has no label of its own and uses the song name as the label.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song summary", action, song);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	/* PLAYER */
	
	public static void TrackEventPlayer (string action, string label, long value)
	{
		string song = ProductsTable.Instance.GetName (TheGame.LevelId);
		
		// The player action carries the caller's label and value, plus the song context.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("player", action, label, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Song", song);
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
	
	// ----- thapfragment
	public static void TrackEventThemeFragment (string action, string label, long value)
	{
		// The theme fragment amount is always sent, with only Difficulty.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("theme fragment", action, label, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	/* STARDUST */

	public static void TrackEventStardust (string action, string location, long value) {
		// TrackEventIncentAdPrize also reaches this method for stardust rewards. The value is sent
		// without a positive check.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("stardust", action, location, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventStardust (string action, string location, long value, string currency) {
		// This is the same as the overload above, with the currency added as a dimension.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("stardust", action, location, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Currency", currency);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventCurrencyExchange (string inputItem, string action, string outputItem, long value) {
		// inputItem fills both the first argument and the Currency dimension. For example, "Gem"
		// exchanged for O gives category "Gem", label O and Currency "Gem".
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (inputItem, action, outputItem, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Currency", inputItem);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	/* EGG */

	public static void TrackEventEgg (string action, string egg_name, long value) {
		// Egg actions send the egg name as label and the amount as value, always.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("egg", action, egg_name, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	public static void TrackEventEgg (string action, string egg_name, long value, string currency) {
		// This adds a Currency dimension to the egg record.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("egg", action, egg_name, value);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("Currency", currency);
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	/* DIFFICULTY CHANGED */

	public static void TrackEventDifficultyChange (  string location, string newDiff  ) {
		// The location is the first argument and the new difficulty the label. The Difficulty
		// dimension reads TheGame.Difficulty at call time, so whether it shows the old or new
		// difficulty depends on when the caller updates it.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent (location, "change difficulty", newDiff);
		eventTrack.AddDimension ("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension ("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}

	/* SONG REQUEST */
	public static void TrackEventSongRequest (string action, string label)
	{
		// Song requests carry the caller's action and label, with Difficulty and the current tab.
		MeldaniaAnalyticsEvent eventTrack = new MeldaniaAnalyticsEvent ("song request", action, label);
		eventTrack.AddDimension("Difficulty", GameModeKeys.GetDifficultyName(TheGame.Difficulty));
		eventTrack.AddDimension("SongTab", SongFilterTabManager.GetCurrentSongTab());
		MeldaniaAnalytics.RecordEvent (eventTrack);
	}
}
