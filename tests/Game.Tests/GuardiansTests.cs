/*
 * Tests of guardian themes, eggs, summons, bands, trophy rewards, the reward spin and the free
 * incentives, each beginning where StartToHome leaves the game. Server state is arranged under
 * GameServer.Gate and pulled to the client with Sync; actions go through dialog methods or
 * SendMessage calls by handler name, and Settle waits out database transactions before assertions
 * read balances on the server (ServerBalance) and on the client. Helpers chain: OpenPreGame opens
 * song select and the pre-game dialog of L9001, OpenGuardiansDialog opens its guardians dialog
 * from there, and Commands reads that dialog's command component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// Guardians (from the pre-game dialog's guardians button), the reward spin and the incentives, from the home screen.
	public class GuardiansTests : HomeTest
	{
		public GuardiansTests()
		{
			// Every test in this class starts from this point, so none repeats the launch.
			StartToHome();
		}

		// Song select as the home menu's Play and 4 keys easy open it, and a song's pre-game dialog as its tile opens it.
		void OpenPreGame()
		{
			HomeScreen home = UnityEngine.Object.FindObjectOfType<HomeScreen>();
			home.PlayCall();
			home.Diff_4Key_Easy();
			Assert.True(Reaches("SongSelectScreen"));
			Player.Run(60);
			// Opens the dialog directly for L9001 rather than through a song tile; the two frames
			// after it let the dialog build.
			PreGameDialog.Show("L9001", false);
			Player.Run(2);
		}

		// The pre-game dialog's guardians button.
		GuardiansDialog OpenGuardiansDialog()
		{
			OpenPreGame();
			PreGameDialog.Instance.ShowGuardianDialog();
			Player.Run(2);
			// The instance that tests later expect to become null once the dialog closes.
			return GuardiansDialog.Instance;
		}

		static GuardiansDialogButtonCommands Commands()
		{
			return GuardiansDialog.Instance.GetComponent<GuardiansDialogButtonCommands>();
		}

		// Guardians the account owns in a theme, on the server, then synced.
		static string[] GiveGuardians(string theme, params (string guardianId, long exp, long level)[] guardians)
		{
			var ids = new List<string>();
			lock (GameServer.Gate)
			{
				foreach (var g in guardians)
				{
					// Ids come from the table's item count before each Put: on a table of n items,
					// two guardians get "gi" + n and "gi" + (n + 1).
					string id = "gi" + Tables.Get("AccountGuardians").Items.Count;
					Tables.Get("AccountGuardians").Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("GuardianInstanceId", id)
						.Set("GuardianId", g.guardianId).Set("Exp", g.exp).Set("Level", g.level).Set("HostingThemeId", theme));
					ids.Add(id);
				}
			}
			// One Sync after all rows are written and the lock is released.
			Sync();
			return ids.ToArray();
		}

		[Fact]
		public void ThemesAreListedBoughtWithTheFragmentDiscountAndUsed_ThenTheDialogClosesToThePreGame()
		{
			Grant("ThapCoin", 1000);
			Grant("TF_S0101", 5);
			GuardiansDialog dialog = OpenGuardiansDialog();
			var items = dialog.themesGrid.itemsGrid.GetComponentsInChildren<GuardiansDialogThemeItem>();
			// Sorted, so the assertion does not depend on the grid's child order.
			Assert.Equal(new[] { "S0001", "S0002", "S0003", "S0004", "S0101", "S0102" }, items.Select(i => i.Theme.Id).OrderBy(i => i));
			Assert.Equal("S0001", dialog.SelectedTheme);
			// The pre-game dialog stays hidden while the guardians dialog is open.
			Assert.False(PreGameDialog.Instance.gameObject.activeSelf);

			items.Single(i => i.Theme.Id == "S0101").SendMessage("ItemClicked");
			Assert.Equal(GuardiansDialogState.Default_Purchase, dialog.GuardiansDialogState);
			// The label shows fragments held over fragments needed: the 5 granted of 10.
			Assert.Equal("5/10", dialog.buyButton.buyLabel.text);
			long coins = ServerBalance("ThapCoin");
			Commands().Purchase();
			// Press(0) takes the first button of the confirmation box.
			Press(0);
			Settle();
			// 250 coins leave the server wallet, the price with the five fragments counted.
			Assert.Equal(coins - 250, ServerBalance("ThapCoin"));
			Assert.Null(GuardiansDialog.Instance);
			// Buying the theme also puts it in use.
			Assert.Equal("S0101", UserTheme.LastSelectedTheme);
			Assert.True(PreGameDialog.Instance.gameObject.activeSelf);
		}

		[Fact]
		public void AnEggFromTheEggShopIncubatesInTheThemeAndHatchesAfterAPlay()
		{
			GuardiansDialog dialog = OpenGuardiansDialog();
			Commands().SelectEgg();
			Assert.True(dialog.selectEgg.guardianEggShopAd.gameObject.activeSelf);
			dialog.selectEgg.guardianEggShopAd.SendMessage("OpenEggShop");
			Settle();
			// The coins arrive after the shop opened, so the shop's purchase sees them through the
			// sync.
			Grant("ThapCoin", 200);
			UICamera.Click(EasyShopDialog.Instance.itemsGrid.GetComponentsInChildren<EasyShopItem>().Single(i => i.name == "ThapCoin_Egg-1_0").buyButtonCollider.gameObject);
			Press(0);
			Settle();
			// The second Press(0) answers the box shown once the purchase has settled.
			Press(0);
			EasyShopDialog.Instance.SendMessage("CloseCall");
			Player.Run(2);
			Assert.Equal(GuardiansDialogState.SelectEgg, dialog.GuardiansDialogState);
			Assert.Equal("Egg-1", dialog.selectEgg.SelectedItem.GuardianEgg.conversionAttribute.AttributeString);
			Commands().SendMessage("SelectEgg_Confirm");
			Settle();
			// Confirming the egg takes it out of the wallet on the server.
			Assert.Equal(0, ServerBalance("Egg-1"));
			Assert.Equal(GuardiansDialogState.Default_Own, dialog.GuardiansDialogState);
			Assert.Equal("Egg-1", Theme.Get("S0001").IncubatingEgg.Value.conversionAttribute.AttributeString);
			dialog.Close();
			Player.Run(2);

			// a play with coins (which carries the theme) that brings the egg to its incubation exp hatches it into the band
			lock (GameServer.Gate)
				Tables.Get("Inventories").Get(AccountPortal.CurrentAccountID, "S0001").Set("HatchExp", 300L);
			Grant("ThapCoin", 1000);
			PreGameDialog.Instance.SendMessage("PlayCall_TC");
			Assert.True(Reaches("GamePlayScreen"));
			Assert.True(Player.RunUntil(() => UnityEngine.Object.FindObjectOfType<PostGameDialog>() != null, 3000)); // the song ends by itself
			PostGameDialog post = UnityEngine.Object.FindObjectOfType<PostGameDialog>();
			PostGameDialogGuardianInstanceGrid grid = post.guardianInstanceGrid;
			PostGameDialogExpBar eggBar = grid.GetComponentInChildren<PostGameDialogEggItem>().expBar;
			// The bar shows the egg's exp before the play: 300 of 350 is 0.857, shown as "86%".
			Assert.Equal("86%", eggBar.percentLabel.text); // the egg's 300 of 350 exp before the play, on its own bar
			Assert.Equal(GuardianOrderCache.BandSize, grid.GetComponentsInChildren<PostGameDialogGuardianInstanceItem>().Length);
			Assert.True(post.playerWidget.expBar.gameObject.activeSelf); // the player's own bar, not an empty slot's
			Player.Run(200);
			// After 200 more frames the bar's animation has ended at full.
			Assert.Equal("Max", eggBar.percentLabel.text);
			Settle();
			Assert.Null(Theme.Get("S0001").IncubatingEgg);
			// The hatched guardian takes the first place of the theme's band order.
			Assert.Equal(GuardianOrderCache.Get("S0001", true)[0], Theme.Get("S0001").GuardianInstances.Single().Id);
		}

		[Fact]
		public void SummonWithoutATicketOpensTheShopAndWithOneAddsAGuardianToTheBand()
		{
			GuardiansDialog dialog = OpenGuardiansDialog();
			// With no ticket held, summoning opens the gacha shop instead of the selection.
			Commands().Band_Summon();
			Settle();
			Assert.Equal(EasyShopType.GuardianGacha, EasyShopDialog.Instance.ShopType);
			EasyShopDialog.Instance.SendMessage("CloseCall");
			Player.Run(2);
			Assert.Equal(GuardiansDialogState.Default_Own, dialog.GuardiansDialogState);

			Grant("Gacha-1o2", 1);
			Commands().Band_Summon();
			Assert.Equal(GuardiansDialogState.SelectGacha, dialog.GuardiansDialogState);
			Commands().SendMessage("SelectGacha_Confirm");
			Settle();
			// The one ticket granted is spent on the server.
			Assert.Equal(0, ServerBalance("Gacha-1o2"));
			GuardianInstance summoned = Theme.Get("S0001").GuardianInstances.Single();
			// The ticket Gacha-1o2 yields a guardian of rarity 1 or 2 only.
			Assert.InRange(summoned.Rarity, 1, 2);
			Assert.Equal(summoned.Id, dialog.guardians.items[0].GuardianInstance.Id);
			Assert.Equal(summoned.Name, dialog.guardians.items[0].name.text);
		}

		[Fact]
		public void TheBandIsOrderedAndItsGuardiansEvolvedWhenEnoughAndReleased()
		{
			string[] ids = GiveGuardians("S0001", ("G01", 100, 5), ("G04", 50, 3));
			GuardiansDialog dialog = OpenGuardiansDialog();
			// Auto assign puts both guardians in the band in the order they were given.
			Commands().SendMessage("EditingPreview_AutoAssign");
			Assert.Equal(ids, GuardianOrderCache.Get("S0001", true));

			// the second slot (its info shows the Lv 3 guardian's ability) emptied, then given its guardian back
			dialog.guardians.items[1].Clicked();
			Assert.Equal("+1", dialog.guardianInfo.ability_antiMiss_label.text);
			// Removing the second slot leaves only the first guardian in the cached order.
			dialog.guardians.SendMessage("Remove");
			Assert.Equal(new[] { ids[0] }, GuardianOrderCache.Get("S0001", true));
			dialog.guardians.items[1].Clicked();
			Assert.Equal(GuardiansDialogState.Editing, dialog.GuardiansDialogState);
			dialog.selectGuardian.OnSelect(dialog.selectGuardian.itemsGrid.GetComponentsInChildren<GuardiansDialogSelectGuardianItem>().Single(i => i.GuardianInstance.Id == ids[1]));
			Commands().SendMessage("Editing_Assign");
			Assert.Equal(ids, GuardianOrderCache.Get("S0001", true));

			// evolving needs the stardust, then the guardian evolves
			dialog.guardians.items[0].Clicked();
			Assert.Equal("Pico", dialog.guardianInfo.nameLabel.text);
			Assert.Equal("+0", dialog.guardianInfo.ability_antiMiss_label.text); // not the Drummy's shown before
			// Without stardust the evolve is refused; Press(0) dismisses the box and the guardian
			// stays G01.
			dialog.guardianInfo.SendMessage("Evolve");
			Press(0);
			Assert.Equal("G01", GuardianInstance.Get(ids[0]).GuardianId);
			Grant("Stardust", 60);
			dialog.guardianInfo.SendMessage("Evolve");
			Settle();
			Assert.Equal("G02", GuardianInstance.Get(ids[0]).GuardianId);
			// Sixty granted, ten left, so the evolve cost 50.
			Assert.Equal(10, ServerBalance("Stardust"));

			dialog.guardians.items[0].Clicked();
			dialog.guardianInfo.SendMessage("Release");
			Press(0);
			Settle();
			Assert.False(GuardianInstance.Get(ids[0]).IsValid);
			// Releasing pays 25 back, so 10 + 25 = 35, matching the message below.
			Assert.Equal(35, ServerBalance("Stardust"));
			Assert.Equal("You received 25 Melodusts.", Box().message.text);
			Assert.Equal(ids[1], dialog.guardians.items[0].GuardianInstance.Id); // the band closes up
		}

		[Fact]
		public void TheProfileShowsTheAccountsTrophySets_AndTheSongsPreGameTrophyWindowClaimsTheAllTrophyRewardOnce()
		{
			lock (GameServer.Gate)
				Tables.Get("AccountScores").Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("ProductId_Mode_Difficulty", LeaderboardHelper.Key("L9001", Lane.lane4, Difficulty.easy, false))
					.Set("BestScore", 160000L).Set("BestCombo", 16L).Set("BestPerfect", 16L).Set("BestAccuracy", "1").Set("LastUpdate", "20240101").Set("Clear", 1L).Set("AllCombo", 1L).Set("AllPerfect", 1L));
			Sync();
			// The profile button is found by the handler name its UIButtonMessage calls.
			UICamera.Click(UnityEngine.Object.FindObjectsOfType<UIButtonMessage>().Single(b => b.functionName == "Profile").gameObject);
			Assert.True(Reaches("ProfileScreen"));
			ProfileScreen profile = UnityEngine.Object.FindObjectOfType<ProfileScreen>();
			// Waits until the trophy table has loaded its single page.
			Wait(() => profile.trophiesSetTable.pageLabel.text == "1/1");
			ProfileTrophiesSet set = profile.trophiesSetTable.GetComponentsInChildren<ProfileTrophiesSet>().Single();
			Assert.True(set.meta.cleared && set.meta.allCombo && set.meta.allPerfect && !set.meta.claimedReward);
			// Switches to the fourth tab, checks that the second is hidden, then returns to the
			// second, which holds the trophy set.
			profile.tabItems[3].SendMessage("Callback");
			Assert.True(profile.tabRoots[3].activeSelf && !profile.tabRoots[1].activeSelf);
			profile.tabItems[1].SendMessage("Callback");

			// a tap on the set opens its song's pre-game dialog, whose trophy window claims the reward
			UICamera.Click(set.gameObject);
			Wait(() => PreGameDialog.Instance != null);
			Player.Run(2);
			TrophyWindow window = PreGameDialog.Instance.trophyWindow;
			Assert.True(window.clearWidget.IsEarned && window.allComboWidget.IsEarned && window.allPerfectOrThapsterWidget.IsEarned);
			Assert.True(window.result_getRewards.activeSelf);
			long coins = ServerBalance("ThapCoin");
			window.SendMessage("GetRewardsCallback");
			Settle();
			// The achievement dialog is closed before reading the trophy window again.
			UnityEngine.Object.FindObjectOfType<AchievementCompleteDialogNewUI>().SendMessage("Close");
			Player.Run(2);
			// The all-trophy reward pays 50 coins on the server.
			Assert.Equal(coins + 50, ServerBalance("ThapCoin"));
			Assert.True(PreGameDialog.Instance.trophyWindow.result_completed.activeSelf);
		}

		[Fact]
		public void BandShowsInPreGameAndACoinPlay_ItsGuardiansGainExp()
		{
			string[] ids = GiveGuardians("S0001", ("G01", 100, 5), ("G04", 0, 1));
			// The band order holds no guardian between the two; pre-game, play and post-game all
			// show the two guardians first and the empty slot third.
			GuardianOrderCache.Set("S0001", new[] { ids[0], "", ids[1] });
			lock (GameServer.Gate)
				Tables.Get("Inventories").Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("ProductId", "S0001").Set("IncubatingEgg", "Egg-1").Set("HatchExp", 175L));
			Sync();
			// The pre-game dialog shows the band of the theme last selected.
			UserTheme.LastSelectedTheme = "S0001";

			OpenPreGame();
			GuardiansPreGameManager preGame = PreGameDialog.Instance.GuardiansManager;
			Assert.Equal("Pico", preGame.GuardianNameA.text);
			Assert.Equal("Drummy", preGame.GuardianNameB.text);
			Assert.True(preGame.GuardianListState.activeSelf);
			Assert.Equal("Exp 50%", preGame.GuardianListState.GetComponentInChildren<GuardianEggExpWidget>(true).expLabel.text);
			Grant("ThapCoin", 1000);
			PreGameDialog.Instance.SendMessage("PlayCall_TC"); // the play downloads the band's bundles
			Assert.True(Reaches("GamePlayScreen"));
			Player.Run(2);
			GuardiansGameplayManager guardians = UnityEngine.Object.FindObjectOfType<GamePlayScreen>().guardiansManager;
			Assert.Equal("guardian_G04(Clone)", guardians.GuardianB.GuardianObject.name);
			Assert.False(guardians.GuardianC.gameObject.activeSelf); // the band's empty slot
			Assert.Equal("conversion_Egg-1", guardians.GuardianEgg.sprite.spriteName);
			Assert.True(Player.RunUntil(() => UnityEngine.Object.FindObjectOfType<PostGameDialog>() != null, 3000));
			Settle();
			PostGameDialogResultMetaGuardianInstance[] shown = PostGameDialog.Instance.ResultMeta.guardianInstances;
			// Pico starts at 100 exp and stays at 100, its EvolveExp; Drummy goes from 0 to what
			// the server stored.
			Assert.Equal(new[] { (100, 100), (0, GuardianInstance.Get(ids[1]).Exp) }, shown.Select(g => (g.guardianOldExp, g.guardianNewExp))); // the maxed Pico's exp stops at its EvolveExp
			// The level follows exp in steps of 25: 1 + 100 / 25 = 5.
			Assert.True(shown[1].guardianNewExp > 0 && GuardianInstance.Get(ids[0]).Level == 1 + shown[0].guardianNewExp / 25);
			var slots = PostGameDialog.Instance.guardianInstanceGrid.GetComponentsInChildren<PostGameDialogGuardianInstanceItem>();
			// The third slot is the empty one: it has no name and no exp bar.
			Assert.Equal(new[] { "Pico", "Drummy", "" }, slots.Select(i => i.nameLabel.text)); // the post-game's slots, each with its exp bar
			Assert.True(slots[1].HasExpAnimation && slots[1].expBar.gameObject.activeSelf && !slots[2].expBar.gameObject.activeSelf);
			Assert.Equal("Max", slots[0].expBar.percentLabel.text);
		}

		[Fact]
		public void RewardSpinAfterASongGrantsAndRespinsForAPrice()
		{
			// With a single entry of weight 1, every spin draws 30 stardust.
			OnlyReward("Stardust", 30);
			Grant("ThapPoint", 20);
			// The spin runs outside a play, so the level and play request it reports are set by
			// hand.
			TheGame.LevelId = "L0001";
			TheGame.PlayRequestId = "play-spin";
			bool finished = false;
			new GamePlayScreenRandomReward_New().Show(() => finished = true);
			Settle();
			var carousel = UnityEngine.Object.FindObjectOfType<RandomRewardCarousel_New>();
			Assert.Equal(30, ServerBalance("Stardust"));
			Assert.Equal(30, ConversionAttribute.From(ConversionKey.Stardust).CurrentAmount);
			Assert.True(Player.RunUntil(() => carousel.respinButton.activeSelf, 300));

			long gems = ServerBalance("ThapPoint");
			carousel.ButtonRespin();
			Settle();
			// A respin costs 5 gems, taken on the server and mirrored on the client.
			Assert.Equal(gems - 5, ServerBalance("ThapPoint"));
			Assert.Equal(gems - 5, AccountPortal.CurrentAccountThapPoint);
			// Two draws of 30 each.
			Assert.Equal(60, ServerBalance("Stardust"));
			Assert.True(Player.RunUntil(() => carousel.doneButton.activeSelf, 300));
			carousel.ButtonClose();
			// Closing the carousel calls the callback given to Show.
			Assert.True(finished);
		}

		[Fact]
		public void RespinWithoutTheGemsOffersTheShop()
		{
			OnlyReward("ThapCoin", 10);
			// A negative grant of the whole balance leaves the wallet at zero: with 20 gems held,
			// Grant(-20) gives 0.
			Grant("ThapPoint", -ServerBalance("ThapPoint"));
			TheGame.LevelId = "L0001";
			TheGame.PlayRequestId = "play-poor";
			new GamePlayScreenRandomReward_New().Show(() => { });
			Settle();
			var carousel = UnityEngine.Object.FindObjectOfType<RandomRewardCarousel_New>();
			Assert.True(Player.RunUntil(() => carousel.respinButton.activeSelf, 300));
			long coins = ServerBalance("ThapCoin");
			carousel.ButtonRespin();
			Settle();
			Assert.NotNull(EasyShopDialog.Instance);
			// The refused respin opens the shop and draws nothing, so the coins are unchanged.
			Assert.Equal(coins, ServerBalance("ThapCoin"));
		}

		// Only this reward can be drawn by the server's spin.
		static void OnlyReward(string type, long value)
		{
			lock (GameServer.Gate)
			{
				Tables.Get("RandomRewards").Items.Clear();
				Tables.Get("RandomRewards").Put(new Item().Set("RewardId", "R").Set("Type", type).Set("Value", value).Set("Weight", 1L));
			}
		}

		[Fact]
		public void ShopOffersFreeEggGachaAndVipIncentives()
		{
			// Each tuple holds the shop type, the free item's id and the reward it grants.
			foreach (var (type, id, reward) in new[] { (EasyShopType.Egg, "FreeEgg_A", "Egg-1"), (EasyShopType.GuardianGacha, "FreeGacha_A", "Gacha-1o2") })
			{
				EasyShopDialog.Show(type);
				Player.Run(2);
				Settle();
				// Inactive children are included; the item's name is "0_" followed by its id.
				EasyShopFreeItem free = EasyShopDialog.Instance.itemsGrid.GetComponentsInChildren<EasyShopFreeItem>(true).Single(i => i.name == "0_" + id);
				Assert.True(free.getButton.activeSelf);
				free.SendMessage("Call");
				Settle();
				Assert.Equal(1, ServerBalance(reward));
				Assert.Equal(1, CurrencyHelper.GetCurrentAmount(reward));
				// After a claim the item shows when it can be claimed again.
				Assert.True(free.availableAgainLabel.gameObject.activeSelf);
				EasyShopDialog.Instance.SendMessage("CloseCall");
				Player.Run(2);
			}

			// free VIP after watching the ads the activity asks for
			IncentAdsFreeVIP vip = IncentActivity.Instance.Find<IncentAdsFreeVIP>();
			Assert.Equal(3, vip.SignalMaximum);
			// Three signals reach the maximum of three that the activity asks for.
			for (int i = 0; i < 3; i++)
				vip.SignalActivityPerformed();
			Assert.True(vip.IsEligibleToGetReward);
			bool claimed = false;
			vip.TryGetReward(ok => claimed = ok);
			Settle();
			Assert.True(claimed);
			// A day of VIP, less a minute allowed for the time that passes during the claim.
			Assert.InRange(VIPManagerInstance.Instance.TimeRemain(), 24 * 3600 - 60, 24 * 3600);
			Assert.False(vip.IsReadyToPerformNextActivity);
		}

		[Fact]
		public void IncentiveIsClaimedOnceUntilItsCooldownEnds()
		{
			var egg = IncentActivity.Instance.Find<IncentActivity_FreeEggBase>(IncentActivityId.FreeEgg_A);
			bool claimed = false;
			egg.TryGetReward(ok => claimed = ok);
			Settle();
			Assert.True(claimed);
			Assert.False(egg.IsEligibleToGetReward);

			// the server refuses a claim before the cooldown ends
			egg.TryGetReward(ok => claimed = ok);
			Settle();
			Assert.False(claimed);
			Assert.Equal(1, ServerBalance("Egg-1"));

			// The server clock runs 25 hours ahead; Sync brings the new eligibility to the client.
			GameServer.TimeShift = TimeSpan.FromHours(25);
			try
			{
				Sync();
				Assert.True(egg.IsEligibleToGetReward);
				egg.TryGetReward(ok => claimed = ok);
				Settle();
				Assert.True(claimed);
				Assert.Equal(2, ServerBalance("Egg-1"));
			}
			finally
			{
				// Reset in finally so later tests see the server's real time.
				GameServer.TimeShift = TimeSpan.Zero;
			}
		}
	}
}
