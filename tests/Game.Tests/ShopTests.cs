/*
 * Tests of the shop dialogs, currency exchange, real-money purchases, VIP, free-VIP ads, daily
 * login and permanent upgrades, each starting at HomeScreen. Two shop UIs are exercised.
 * EasyShopDialog is clicked through UICamera like a tap. ShopDialogNewUI has its Unity UI buttons'
 * onClick invoked directly. Client balances come from AccountPortal and server balances from the
 * wallet under GameServer.Gate. Worked amounts follow a new account's 500 ThapCoin and 10
 * ThapPoint, which the assertions across tests imply.
 */
using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.Purchasing.StandIn;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// Shops, currencies, purchases, VIP and daily login, from the home screen.
	public class ShopTests : HomeTest
	{
		public ShopTests()
		{
			// The base constructor runs first and resets the server, so each test starts at
			// HomeScreen in GLOBAL on fresh server data.
			StartToHome();
		}

		public override void Dispose()
		{
			// Turns paying off, so a test that called PayNextPurchases(true) doesn't leave it on
			// for the next test.
			StoreStandIn.PayNextPurchases(false);
			base.Dispose();
		}

		[Fact]
		public void ShopRowsShowTheirNamesAndPricesAndCheckTheBalance_ThenTheExchangeSucceeds()
		{
			// 10 − 10 leaves 0 ThapPoint, below the row's price of 10, so the buy shows the
			// not-enough layout.
			Grant("ThapPoint", -10);
			ShopDialogNewUI.Show(EasyShopType.ThapPoint_ThapCoin);
			Settle();
			ShopItemNewUI row = ShopDialogNewUI.Instance.itemRoot.GetComponentsInChildren<ShopItemNewUI>().Single();
			Assert.Equal("1,000 ThapCoins", row.valueLabel.text);
			Assert.Equal("10", row.priceWidget.valueLabel.text.Trim());
			row.buyButtonSprite.onClick.Invoke();
			Assert.True(ShopItemNewUI.PurchaseDialogInstance.notEnoughLayout.activeSelf);
			ShopItemNewUI.PurchaseDialogInstance.Cancel();
			Assert.True(Player.RunUntil(() => ShopItemNewUI.PurchaseDialogInstance == null, 120)); // closes once its tween ends

			Grant("ThapPoint", 10);
			// UpdateUI makes the row re-check the balance after the grant, before the second
			// click.
			row.UpdateUI();
			row.buyButtonSprite.onClick.Invoke();
			Assert.True(ShopItemNewUI.PurchaseDialogInstance.confirmLayout.activeSelf);
			ShopItemNewUI.PurchaseDialogInstance.Purchase();
			Settle();
			Assert.NotNull(Box());
			// 500 starting coins plus the row's 1,000 gives 1,500. The row's own label still reads
			// 1,000 after the purchase.
			Assert.Equal(1500, AccountPortal.CurrentAccountThapCoin);
			Assert.Equal("1,500", ShopDialogNewUI.Instance.currencyWidgetCoin_prefab.valueLabel.text.Trim());
			Assert.Equal("1,000 ThapCoins", row.valueLabel.text);
			Assert.True(Player.RunUntil(() => ShopItemNewUI.PurchaseDialogInstance == null, 120));
		}

		[Fact]
		public void TheNguiThemeShopListsTheThemesTiles_ThenBuysOneAndSelectsIt()
		{
			GlobalManager.instance.CreateThemeShop(); // what LoadThemeShopPopup's button does
			Player.Run(30);
			ThemeShopManager shop = UnityEngine.Object.FindObjectOfType<ThemeShopManager>();
			Assert.Equal(ThemeCategory.All, shop.currentCategory);
			// The All category lists six tiles.
			Assert.Equal(6, shop.skinItemParent.childCount);

			ProductSkinControl neon = shop.skinItemParent.GetComponentsInChildren<ProductSkinControl>().Single(t => t.name == "S0002");
			neon.OnClickBuy();
			Press(0);
			Settle();
			// 500 − the theme's price of 300 (the S0002 price the new UI shows) leaves 200.
			Assert.Equal(200, ServerBalance("ThapCoin"));
			Assert.True(InventoryTable.Instance.HasProduct("S0002"));
			// The second button of the box shown after the purchase.
			Press(1);
			shop.skinInfoControl.OnClickFavorite();
			Assert.Equal("S0002", UserTheme.LastSelectedTheme);
		}

		static EasyShopItem[] EasyShopItems()
		{
			// Without includeInactive, Unity skips inactive rows, so only the rows shown on the
			// current tab are returned.
			return EasyShopDialog.Instance.itemsGrid.GetComponentsInChildren<EasyShopItem>();
		}

		static EasyShopDialog OpenEasyShop(EasyShopType type)
		{
			EasyShopDialog.Show(type);
			Player.Run(2);
			Settle();
			return EasyShopDialog.Instance;
		}

		static void CloseEasyShop()
		{
			// SendMessage calls CloseCall by name, as the dialog's close button would. One step
			// lets the close take effect, after which Instance is null.
			EasyShopDialog.Instance.SendMessage("CloseCall");
			Player.Run(1);
		}

		[Fact]
		public void EachShopTabListsItsItemsFromTheTables()
		{
			var tabs = new (EasyShopType, string[])[]
			{
				(EasyShopType.IAP, new[] { "tp_pack_1", "tp_pack_2" }), (EasyShopType.VIP, new[] { "vip_30" }),
				(EasyShopType.ThapPoint_ThapCoin, new[] { "ThapPoint_ThapCoin_0" }), (EasyShopType.Items, new[] { "09 02 03", "11 02 05" }),
				(EasyShopType.Upgrades, new[] { "14" }), (EasyShopType.Skins, new[] { "S0002", "S0003" }), (EasyShopType.Egg, new[] { "ThapCoin_Egg-1_0" }),
				(EasyShopType.GuardianGacha, new[] { "ThapPoint_Gacha-1o3_0" }), (EasyShopType.Stardust, new[] { "ThapCoin_Stardust_0" })
			};
			UnityEngine.Object.FindObjectOfType<HomeScreen>().Shop(); // the home menu's shop button
			foreach (var (type, names) in tabs)
			{
				OpenEasyShop(type);
				Assert.Equal(type, EasyShopDialog.Instance.ShopType);
				// Every listed name must appear among the rows; Superset allows extra rows.
				Assert.Superset(names.ToHashSet(), EasyShopItems().Select(i => i.name).ToHashSet());
				CloseEasyShop();
				Assert.Null(EasyShopDialog.Instance);

				// The same tab is then chosen in ShopDialogNewUI through its menu button, to check
				// that the second UI lists the same items.
				ShopDialogNewUI.Instance.menuRoot.GetComponentsInChildren<ShopMenuItemNewUI>().Single(t => t.shopType == type).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				Player.Run(2);
				Settle();
				Assert.Equal(type, ShopDialogNewUI.Instance.ShopType);
				// includeInactive is true here, so hidden rows count too, unlike EasyShopItems.
				Assert.Superset(names.ToHashSet(), ShopDialogNewUI.Instance.itemRoot.GetComponentsInChildren<ShopItemNewUI>(true).Select(i => i.name).ToHashSet());
			}
			// the Items tab: each row's buy box closes on Cancel, and the tab's info button opens the items' info, which closes
			ShopDialogNewUI.Instance.menuRoot.GetComponentsInChildren<ShopMenuItemNewUI>().Single(t => t.shopType == EasyShopType.Items).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Settle();
			foreach (ShopItemNewUI row in ShopDialogNewUI.Instance.itemRoot.GetComponentsInChildren<ShopItemNewUI>())
			{
				row.buyButtonSprite.onClick.Invoke();
				ShopItemNewUI.PurchaseDialogInstance.Cancel();
				// Each box must be gone before the next row's click opens its own, because
				// PurchaseDialogInstance holds only one box.
				Assert.True(Player.RunUntil(() => ShopItemNewUI.PurchaseDialogInstance == null, 120));
			}
			ShopDialogNewUI.Instance.itemInfoButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			ItemInfoDialogNewUI info = UnityEngine.Object.FindObjectsOfType<ItemInfoDialogNewUI>().Single();
			Player.Run(1);
			Assert.Equal(2, info.itemRoot.childCount); // each item once
			// Two texts per item, taken in hierarchy order.
			Assert.Equal(new[] { "Auto-Perfect 3", "Auto perfect x 3", "Anti-Miss 5", "Anti-miss x 5" }, info.itemRoot.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));
			info.AnimateClose();
			Assert.True(Player.RunUntil(() => info == null, 120));
			// the VIP tab's info button opens the VIP info, which closes
			ShopDialogNewUI.Instance.menuRoot.GetComponentsInChildren<ShopMenuItemNewUI>().Single(t => t.shopType == EasyShopType.VIP).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Settle();
			ShopDialogNewUI.Instance.vipInfoButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			// FindObjectsOfType also returns subclasses of InfoDialogNewUI, so the exact-type
			// check picks the plain VIP info dialog.
			InfoDialogNewUI vipInfo = UnityEngine.Object.FindObjectsOfType<InfoDialogNewUI>().Single(d => d.GetType() == typeof(InfoDialogNewUI));
			vipInfo.AnimateClose();
			Assert.True(Player.RunUntil(() => vipInfo == null, 120));
			ShopDialogNewUI.Instance.backButton.onClick.Invoke(); // closes once its tween ends
			Assert.True(Player.RunUntil(() => ShopDialogNewUI.Instance == null, 120));

			// the NGUI shop's tab row: the tabs its Awake leaves shown
			OpenEasyShop(EasyShopType.Egg);
			foreach (EasyShopType type in new[] { EasyShopType.IAP, EasyShopType.ThapPoint_ThapCoin, EasyShopType.Items, EasyShopType.VIP })
			{
				UICamera.Click(EasyShopDialog.Instance.menuRoot.GetComponentsInChildren<EasyShopMenuItem>().Single(t => t.shopType == type).gameObject);
				Player.Run(2);
				Settle();
				// Each UICamera click on a tab must switch the dialog's ShopType.
				Assert.Equal(type, EasyShopDialog.Instance.ShopType);
			}
		}

		[Fact]
		public void GemsBuyCoinsThenTheEmptyWalletOffersTheGemShop()
		{
			OpenEasyShop(EasyShopType.ThapPoint_ThapCoin);
			// The coin tab has exactly one row; Single throws otherwise.
			EasyShopItem coins = EasyShopItems().Single();
			UICamera.Click(coins.buyButtonCollider.gameObject);
			Press(0);
			Settle();
			// Starting gems: 10 − 10 = 0. Coins: 500 + 1,000 = 1,500.
			Assert.Equal(0, AccountPortal.CurrentAccountThapPoint);
			Assert.Equal(1500, AccountPortal.CurrentAccountThapCoin);
			Assert.Equal(new[] { "0", "1,500" }, EasyShopDialog.Instance.GetComponentsInChildren<CurrencyWidget>().Select(w => w.valueLabel.text)); // the dialog's own widgets
			Press(0);

			// With 0 ThapPoint the same buy offers the gem shop; the box's first button takes that
			// offer and the dialog switches to IAP.
			UICamera.Click(coins.buyButtonCollider.gameObject);
			Press(0);
			Player.Run(2);
			Assert.Equal(EasyShopType.IAP, EasyShopDialog.Instance.ShopType);
			CloseEasyShop();

			OpenEasyShop(EasyShopType.Egg);
			UICamera.Click(EasyShopItem("ThapCoin_Egg-1_0").buyButtonCollider.gameObject);
			Press(0);
			Settle();
			// 1,500 − 200 for the egg leaves 1,300, and the account holds one Egg-1.
			Assert.Equal(1300, AccountPortal.CurrentAccountThapCoin);
			Assert.Equal(1, CurrencyHelper.GetCurrentAmount("Egg-1"));
		}

		static EasyShopItem EasyShopItem(string name)
		{
			return EasyShopItems().Single(i => i.name == name);
		}

		[Fact]
		public void MoneyPurchasesAreRefusedUnpaidAndRedeemedWhenPaid()
		{
			OpenEasyShop(EasyShopType.IAP);
			UICamera.Click(EasyShopItem("tp_pack_1").buyButtonCollider.gameObject);
			Assert.True(Player.RunUntil(() => Box() != null, 10));
			// With paying off the purchase fails, the box title starts with [605], and the balance
			// stays at the starting 10.
			Assert.StartsWith("[605]", Box().title.text);
			Press(0);
			Assert.False(EasyShopDialog.Instance.Processing);
			Assert.Equal(10, AccountPortal.CurrentAccountThapPoint);

			StoreStandIn.PayNextPurchases(true);
			UICamera.Click(EasyShopItem("tp_pack_1").buyButtonCollider.gameObject);
			Settle();
			// Once paid, tp_pack_1 adds 100: 10 → 110. Processing is false after both the refusal
			// and the success.
			Assert.Equal(110, AccountPortal.CurrentAccountThapPoint);
			Assert.False(EasyShopDialog.Instance.Processing);
			Press(0);
			CloseEasyShop();

			OpenEasyShop(EasyShopType.VIP);
			UICamera.Click(EasyShopItem("vip_30").buyButtonCollider.gameObject);
			Settle();
			Assert.True(VIPManagerInstance.Instance.IsActive());
			// vip_30 gives 30 × 86,400 = 2,592,000 s, less up to 60 s already elapsed.
			Assert.InRange(VIPManagerInstance.Instance.TimeRemain(), 30 * 86400 - 60, 30 * 86400);
		}

		[Fact]
		public void RestoreWithNothingPendingSaysSo()
		{
			OpenEasyShop(EasyShopType.IAP);
			// Restore is called by name through SendMessage.
			EasyShopDialog.Instance.SendMessage("Restore");
			Assert.True(Player.RunUntil(() => Box() != null, 10));
			Assert.Equal("No purchase to restore.", Box().message.text);
			Press(0);
			Assert.False(EasyShopDialog.Instance.Processing);
		}

		[Fact]
		public void ThemeBoughtThenFavouritedAndSelected()
		{
			ShopDialogNewUI.Show(EasyShopType.Skins);
			Player.Run(2);
			Settle();
			// Looks rows up by name among all rows, inactive ones included.
			Func<string, ShopItemNewUI> row = id => ShopDialogNewUI.Instance.itemRoot.GetComponentsInChildren<ShopItemNewUI>(true).Single(i => i.name == id);
			// each row shows what applies: buy, Used, Set, the owned and VIP icons
			Func<ShopItemNewUI, bool[]> shown = r => new[] { r.buyButtonSprite.gameObject.activeSelf, r.themeUsedButton.activeSelf, r.themeSetButton.activeSelf, r.ownedIcon.activeSelf, r.vipIcon.activeSelf };
			ShopItemNewUI neon = row("S0002");
			Assert.Equal(new[] { true, false, false, false, false }, shown(neon));
			Assert.Equal(new[] { false, true, false, false, false }, shown(row("S0001"))); // free, in use
			Assert.Equal(new[] { false, false, true, false, true }, shown(row("S0004"))); // free for VIP
			neon.buyButtonSprite.onClick.Invoke(); // the row's buy button
			ThemeInfoDialogNewUI info = UnityEngine.Object.FindObjectOfType<ThemeInfoDialogNewUI>();
			Assert.Equal("300", info.priceWidget.valueLabel.text.Trim());

			info.buyButton.onClick.Invoke(); // the dialog's own buttons
			Press(0);
			Settle();
			Assert.Equal(200, AccountPortal.CurrentAccountThapCoin);
			Assert.True(InventoryTable.Instance.HasProduct("S0002"));
			// Once owned, the row hides its buy button and shows only Set.
			Assert.Equal(new[] { false, false, true, false, false }, shown(neon));
			Press(0);

			info.setFavouriteButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.True(ShopNewUIHelper.IsThemeFavorite("S0002"));
			Assert.Equal("S0002", UserTheme.LastSelectedTheme);
			// Favouriting also selects the theme and raises the count from 1/5 to 2/5; removing
			// brings it back to 1/5.
			Assert.Equal("2/5", ShopDialogNewUI.Instance.themeFavouritedAmount.text);
			info.removeFavouriteButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.Equal("1/5", ShopDialogNewUI.Instance.themeFavouritedAmount.text);
			info.AnimateClose();
			Assert.True(Player.RunUntil(() => info == null, 120));
			// The row's Set and Used buttons change the same count as the dialog's buttons.
			neon.themeSetButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke(); // the row's own Set and Used
			Assert.Equal("2/5", ShopDialogNewUI.Instance.themeFavouritedAmount.text);
			neon.themeUsedButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.Equal("1/5", ShopDialogNewUI.Instance.themeFavouritedAmount.text);

			// Ocean's 50 gems are more than the account has: the box's shop button opens the gem shop in place of the info
			ShopDialogNewUI.Instance.itemRoot.GetComponentsInChildren<ShopItemNewUI>(true).Single(i => i.name == "S0003").buyButtonSprite.onClick.Invoke();
			info = UnityEngine.Object.FindObjectOfType<ThemeInfoDialogNewUI>();
			info.buyButton.onClick.Invoke();
			Press(0);
			Settle();
			// The box's first button switches the shop to IAP and closes the info dialog.
			Assert.Equal(EasyShopType.IAP, ShopDialogNewUI.Instance.ShopType);
			Assert.True(Player.RunUntil(() => info == null, 120));
		}

		// Sorting the themes opens the shop anew in place: its caller hears of the close once, when it closes.
		[Fact]
		public void SortingTheThemesLeavesTheShopOpenForItsCaller()
		{
			int closed = 0;
			ShopDialogNewUI.Show(EasyShopType.Skins, () => closed++);
			Player.Run(2);
			Settle();
			// Setting a Unity UI Dropdown's value fires onValueChanged, which sorts and reopens
			// the shop. closed stays 0 through that reopen and becomes 1 only at CloseCall.
			ShopDialogNewUI.Instance.themeSortingDropdown.value = 1;
			Player.Run(2);
			Settle();
			Assert.Equal(0, closed);
			ShopDialogNewUI.Instance.SendMessage("CloseCall");
			Assert.Equal(1, closed);
		}

		[Fact]
		public void SongBoughtWithGemsLockedByLevelUnlessVipAndFreeOfTheDay()
		{
			// 10 + 20 gives 30 ThapPoint, and the song costs 20, leaving the 10 asserted below.
			Grant("ThapPoint", 20);
			bool bought = false;
			ProductPurchase.DoClientBuy("L0003", null, null, () => bought = true, null, null, SongPurchaseLocation.SongInfoScreen);
			Press(1);
			Settle();
			Assert.True(bought);
			Assert.Equal(10, AccountPortal.CurrentAccountThapPoint);
			Assert.True(InventoryTable.Instance.HasProduct("L0003"));

			// L0004 on lane4 easy needs level 15, which the new account lacks; L0001 is not
			// locked.
			Assert.True(ProductLocker.IsLockedSong("L0004", Lane.lane4, Difficulty.easy));
			Assert.Equal(15, ProductLocker.GetMinimumLevel("L0004", Lane.lane4, Difficulty.easy));
			Assert.False(ProductLocker.IsLockedSong("L0001", Lane.lane4, Difficulty.easy));
			lock (GameServer.Gate)
				AccountWith("VIPExpire", GameServer.UnixNow + 3600).Set("FSD", "L0002");
			Sync();
			// Being VIP lifts the level lock on L0004.
			Assert.False(ProductLocker.IsLockedSong("L0004", Lane.lane4, Difficulty.easy));
			Assert.True(Promotions.IsFSD("L0002"));
			Assert.False(Promotions.IsFSD("L0003"));
		}

		static ShopFreeVIPItemNewUI OpenFreeVip()
		{
			ShopDialogNewUI.Show(EasyShopType.VIP);
			Player.Run(2);
			Settle();
			ShopFreeVIPItemNewUI item = UnityEngine.Object.FindObjectOfType<ShopFreeVIPItemNewUI>();
			Wait(() => item.buttonRoot.activeSelf); // its ad cached
			return item;
		}

		// The VIP tab's "Free 1 day": an ad closed early (the back key closes the shop under it) gets "Error 3535"; three
		// ads watched to their end count 1/3, 2/3 and 3/3, then the server grants a day of VIP and the widget shows it.
		[Fact]
		public void TheFreeVipAdsWatchedToTheEndThreeTimesGrantADayOfVip()
		{
			ShopFreeVIPItemNewUI item = OpenFreeVip();
			Assert.Equal("Free 1 day", item.rewardText.text);
			item.Click();
			Player.Run(120);
			InputFeed.Press(KeyCode.Escape);
			Wait(() => Box() != null);
			// The early close gives an error box instead of a progress count.
			Assert.Equal("Error 3535", Box().title.text);
			Press(0);

			item = OpenFreeVip();
			Assert.Equal("0/3", item.progressLabel.text);
			foreach (string count in new[] { "1/3", "2/3", "3/3" })
			{
				Wait(() => item.buttonRoot.activeSelf);
				item.Click();
				Wait(() => item.progressLabel.text == count); // the 15 s ad played to its end
				Press(0);
			}
			Settle();
			lock (GameServer.Gate)
				Assert.InRange(Accounts.VipRemain(Accounts.Table.Get(AccountPortal.CurrentAccountID)), 86400 - 60, 86400);
			Assert.True(VIPManagerInstance.Instance.IsActive());
			Assert.Equal("1 day", ShopDialogNewUI.Instance.currencyWidgetVIP_prefab.valueLabel.text);
			lock (GameServer.Gate) // the views' events, stored under the free-VIP placement
				Assert.Equal(new[] { "zt-freevip" }, Tables.Get("ZendaToEvents").Items.Where(e => e.S("CreativeId").StartsWith("CR_INCENT")).Select(e => e.S("PlacementId")).Distinct());
		}

		static Item AccountWith(string attr, object value)
		{
			// Set returns the item, so a caller can chain another Set. The only caller holds
			// GameServer.Gate around it.
			return Accounts.Table.Get(AccountPortal.CurrentAccountID).Set(attr, value);
		}

		[Fact]
		public void DailyLoginGrantsTheBoardRewardOncePerDay()
		{
			bool signedIn = false;
			FacebookConnect2.LogIn(r => signedIn = r.success);
			// The sign-in must succeed before check-in; the base Dispose logs out afterwards.
			Assert.True(Player.RunUntil(() => signedIn, 600));
			bool closed = false;
			DailyLoginDialogNewUI.CheckIn(() => closed = true);
			Settle();
			// 540 is the starting 500 plus 40, the first day's amount on the seven-day board.
			Assert.Equal(540, AccountPortal.CurrentAccountThapCoin);
			DailyLoginDialogNewUI board = UnityEngine.Object.FindObjectOfType<DailyLoginDialogNewUI>();
			Assert.Equal(7, board.dailyItemList.Count);
			board.SendMessage("OnClose");
			Assert.True(Player.RunUntil(() => closed, 120));

			closed = false;
			DailyLoginDialogNewUI.CheckIn(() => closed = true);
			Settle();
			// A second check-in on the same day calls back at once, opens no dialog and grants no
			// coins.
			Assert.True(closed);
			Assert.Null(UnityEngine.Object.FindObjectOfType<DailyLoginDialogNewUI>());
			Assert.Equal(540, AccountPortal.CurrentAccountThapCoin);
		}

		[Fact]
		public void HomesFacebookSignInChecksInOnTheBoardOfSevenDays()
		{
			UnityEngine.Object.FindObjectOfType<HomeScreen>().facebookSignin.SignInFacebook();
			DailyLogInNewDialog board = null;
			Wait(() => (board = UnityEngine.Object.FindObjectOfType<DailyLogInNewDialog>()) != null);
			Settle();
			DailyLogInItem[] days = { board.Day1, board.Day2, board.Day3, board.Day4, board.Day5, board.Day6, board.Day7 };
			Assert.Equal(Enumerable.Range(1, 7), days.Select(d => d.dateNumber));
			// Days 1 to 6 rise from 40 to 140 in steps of 20; day 7 shows x 5.
			Assert.Equal(new[] { "x 40", "x 60", "x 80", "x 100", "x 120", "x 140", "x 5" }, days.Select(d => d.priceWidget.valueLabel.text));
			// On a new account only the first day has the active frame.
			Assert.Equal("slide_item_slot_active", days[0].frame.spriteName);
			Assert.Equal("", days[1].frame.spriteName);
		}

		[Fact]
		public void PermanentUpgradeIsBoughtOnce()
		{
			Grant("ThapPoint", 100);
			OpenEasyShop(EasyShopType.Upgrades);
			UICamera.Click(EasyShopItem("14").buyButtonCollider.gameObject);
			Press(0);
			Settle();
			Press(0);
			Assert.True(EasyShopItem("14").IsUpgraded);
			// 10 + 100 = 110 ThapPoint; the upgrade costs 50, leaving 60.
			Assert.Equal(60, AccountPortal.CurrentAccountThapPoint);

			CurrencyExchangeResponse again = null;
			CurrencyExchange.Exchange("ThapPoint", "SpeedX5", 0, 1, r => again = r);
			Settle();
			Assert.False(again.ok);
			// A direct exchange for the upgrade after it is owned is refused with 403, and the
			// server wallet stays at 60.
			Assert.Equal(403, again.errorcode);
			lock (GameServer.Gate)
				Assert.Equal(60, Wallet.Balance(AccountPortal.CurrentAccountID, "ThapPoint"));
		}
	}
}
