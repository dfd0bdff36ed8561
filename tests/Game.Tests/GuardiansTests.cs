using System;
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	// The scene the guardian tests run in: it serializes a GlobalManager (as AppLaunch does) and a locale.
	public class GuardiansTestScene : MonoBehaviour
	{
		public GlobalManager globalManager;
		public LocaleStrings english;
	}

	// Guardians, eggs and gacha, the reward spin, post-game, trophies, profile and incentives, against the stand-in server.
	public class GuardiansTests : EngineTest
	{
		readonly ITestOutputHelper output;

		public GuardiansTests(ITestOutputHelper output)
		{
			this.output = output;
			Player.LogWritten += Log;
			GameServer.Handled += Log;
			GameServer.Reset();
			GameServer.Start();
			Player.LoadScene("AppLaunch");
			Player.LoadScene(typeof(GuardiansTestScene).FullName);
			GuardiansTestScene scene = UnityEngine.Object.FindObjectOfType<GuardiansTestScene>();
			if (GlobalManager.instance == null)
				UnityEngine.Object.Instantiate(scene.globalManager);
			scene.english.GuardianDialog_releaseSuccess_message = "You received XXXXX.";
			ChooseDefaultRegion(scene.english);
		}

		void Log(string line)
		{
			output.WriteLine(line);
		}

		public override void Dispose()
		{
			Player.LogWritten -= Log;
			GameServer.Handled -= Log;
			base.Dispose();
		}

		static long ServerBalance(string type)
		{
			lock (GameServer.Gate)
				return Wallet.Balance(AccountPortal.CurrentAccountID, type);
		}

		static UIMsgBox Box()
		{
			return UnityEngine.Object.FindObjectsOfType<UIMsgBox>().LastOrDefault(b => !b.isDestroyed);
		}

		static void Press(int button)
		{
			Assert.True(Player.RunUntil(() => Box() != null, 10));
			Box().GetComponentsInChildren<MsgBoxItem>()[button].GetComponentInChildren<UIButtonMessage>().SendMessage("OnClick");
			Player.Run(1);
		}

		// A part of a prefab, as the missing prefab holds it: a blank copy under the prefab's root.
		static T Part<T>(Component parent) where T : Component
		{
			return UnityEngine.Object.Instantiate(Resources.Load<T>(typeof(T).Name), parent.transform);
		}

		// The guardians dialog prefab: the dialog and its button commands, each of its parts, a band of three slots,
		// the egg grid's shop ad.
		static void GiveGuardiansDialogPrefab()
		{
			GuardiansDialog prefab = Resources.Load<GuardiansDialog>("GuardiansDialog");
			prefab.gameObject.AddComponent<GuardiansDialogButtonCommands>();
			foreach (var field in typeof(GuardiansDialog).GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
				field.SetValue(prefab, typeof(GuardiansTests).GetMethod("Part", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
					.MakeGenericMethod(field.FieldType).Invoke(null, new object[] { prefab }));
			for (int i = 0; i < 3; i++)
				Part<GuardiansDialogGuardianItem>(prefab.guardians);
			prefab.themesGrid.guardianDialog = prefab;
			prefab.selectEgg.guardiansDialog = prefab.selectGacha.guardiansDialog = prefab.selectGuardian.guardiansDialog = prefab;
			prefab.selectEgg.eggInfo = prefab.eggInfo;
			prefab.selectEgg.guardianEggShopAd = Part<GuardianEggShopAd>(prefab);
			prefab.selectGacha.gachaInfo = prefab.gachaInfo;
			prefab.selectGuardian.guardianInfo = prefab.guardianInfo;
			PriceWidget2 evolvePrice = prefab.guardianInfo.evolvePriceWidget;
			evolvePrice.valueLabel.transform.parent = evolvePrice.transform;
			GlobalManager.instance.guardiansDialog_prefab = prefab.gameObject;
		}

		static GuardiansDialogButtonCommands OpenGuardiansDialog(string theme = "S0001")
		{
			UserTheme.LastSelectedTheme = theme;
			GiveGuardiansDialogPrefab();
			if (PreGameDialog.Instance == null)
				PreGameDialog.Show("L0001", false);
			Player.Run(2);
			PreGameDialog.Instance.ShowGuardianDialog();
			Player.Run(2);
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
					string id = "gi" + Tables.Get("AccountGuardians").Items.Count;
					Tables.Get("AccountGuardians").Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("GuardianInstanceId", id)
						.Set("GuardianId", g.guardianId).Set("Exp", g.exp).Set("Level", g.level).Set("HostingThemeId", theme));
					ids.Add(id);
				}
			}
			Sync();
			return ids.ToArray();
		}

		static T[] Under<T>(Component parent) where T : Component
		{
			return parent.GetComponentsInChildren<T>(true);
		}

		static HitEval Record(int perfect, int great, int miss, bool dead = false)
		{
			HitEval hitEval = new GameObject("hitEval").AddComponent<HitEval>();
			hitEval.record.perfect = perfect;
			hitEval.record.great = great;
			hitEval.record.miss = miss;
			hitEval.record.maxcombo = perfect + great;
			hitEval.record.score = 10000 * perfect + 5000 * great;
			if (dead)
				hitEval.IsDead = true;
			return hitEval;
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
		public void ThemeDialogOpensFromPreGameToBrowseUseAndBuyThemes()
		{
			Grant("ThapCoin", 1000);
			Grant("TF_S0101", 5);
			var commands = OpenGuardiansDialog();
			GuardiansDialog dialog = GuardiansDialog.Instance;
			Assert.Equal("S0001", dialog.SelectedTheme);

			// browse: a theme not owned offers its purchase
			var item = Under<GuardiansDialogThemeItem>(dialog.themesGrid.itemsGrid).First(i => i.Theme.Id == "S0101");
			item.SendMessage("ItemClicked");
			Assert.Equal("S0101", dialog.SelectedTheme);
			Assert.Equal(GuardiansDialogState.Default_Purchase, dialog.GuardiansDialogState);

			// bought with coins, half the price off for half the fragments, then used
			long coins = ServerBalance("ThapCoin");
			commands.Purchase();
			Press(0);
			Settle();
			Assert.Equal(coins - 250, ServerBalance("ThapCoin"));
			Assert.True(InventoryTable.Instance.HasProduct("S0101"));
			Assert.Null(GuardiansDialog.Instance);
			Assert.Equal("S0101", UserTheme.LastSelectedTheme);
		}

		[Fact]
		public void ThemeTooDearOffersTheGemShop()
		{
			Grant("ThapPoint", 20 - ServerBalance("ThapPoint"));
			OpenGuardiansDialog();
			GuardiansDialog.Instance.Select("S0102");
			GuardiansDialog.Instance.BuyTheme();
			Press(0);
			Assert.NotNull(EasyShopDialog.Instance);
			Assert.False(InventoryTable.Instance.HasProduct("S0102"));
		}

		[Fact]
		public void EggIncubatesInATheme_AndWithoutEggsTheEggShopOpens()
		{
			var commands = OpenGuardiansDialog();
			GuardiansDialog dialog = GuardiansDialog.Instance;
			commands.SelectEgg();
			Assert.True(dialog.selectEgg.guardianEggShopAd.gameObject.activeSelf);
			dialog.selectEgg.guardianEggShopAd.SendMessage("OpenEggShop");
			Player.Run(2);
			Assert.NotNull(EasyShopDialog.Instance);
			EasyShopDialog.Instance.SendMessage("CloseCall");
			Player.Run(2);

			Grant("Egg-1", 2);
			commands.SelectEgg();
			Assert.Equal(GuardiansDialogState.SelectEgg, dialog.GuardiansDialogState);
			Assert.Equal("Egg-1", dialog.selectEgg.SelectedItem.GuardianEgg.conversionAttribute.AttributeString);
			commands.SendMessage("SelectEgg_Confirm");
			Settle();
			Assert.Equal(1, ServerBalance("Egg-1"));
			Assert.Equal(1, ConversionAttribute.From(ConversionKey.Egg, 1).CurrentAmount);
			Assert.Equal(1, Theme.Get("S0001").IncubatingEgg.Value.conversionAttribute.triggers.Value.Value);
			Assert.Equal(GuardiansDialogState.Default_Own, dialog.GuardiansDialogState);
		}

		[Fact]
		public void EggOfTooRareAnInstrumentIsRefusedByTheTheme()
		{
			Grant("Egg-5", 1);
			var commands = OpenGuardiansDialog();
			commands.SelectEgg();
			commands.SendMessage("SelectEgg_Confirm");
			Assert.True(Player.RunUntil(() => Box() != null, 10));
			Assert.Equal(1, ServerBalance("Egg-5"));
			Assert.Null(Theme.Get("S0001").IncubatingEgg);
		}

		[Fact]
		public void GachaTicketSummonsAGuardianIntoTheBand_AndWithoutOneTheShopOpens()
		{
			var commands = OpenGuardiansDialog();
			GuardiansDialog dialog = GuardiansDialog.Instance;
			commands.Band_Summon();
			Player.Run(2);
			Assert.NotNull(EasyShopDialog.Instance);
			EasyShopDialog.Instance.SendMessage("CloseCall");
			Player.Run(2);

			Grant("Gacha-1o2", 1);
			commands.Band_Summon();
			Assert.Equal(GuardiansDialogState.SelectGacha, dialog.GuardiansDialogState);
			commands.SendMessage("SelectGacha_Confirm");
			Settle();
			Assert.Equal(0, ServerBalance("Gacha-1o2"));
			GuardianInstance summoned = Theme.Get("S0001").GuardianInstances.Single();
			Assert.InRange(summoned.Rarity, 1, 2);
			Assert.Equal(summoned.Id, GuardianOrderCache.Get("S0001", true)[0]);
			Assert.Equal(summoned.Id, dialog.guardians.items[0].GuardianInstance.Id);
		}

		[Fact]
		public void BandIsArrangedPerTheme()
		{
			string[] ids = GiveGuardians("S0001", ("G01", 0, 1), ("G03", 0, 1), ("G06", 0, 1));
			var commands = OpenGuardiansDialog();
			GuardiansDialog dialog = GuardiansDialog.Instance;

			commands.SendMessage("EditingPreview_AutoAssign");
			Assert.Equal(new[] { ids[1], ids[2], ids[0] }, GuardianOrderCache.Get("S0001", true));

			// remove the first guardian from its slot, then assign it back to the empty slot
			dialog.guardians.items[0].Clicked();
			dialog.guardians.SendMessage("Remove");
			Assert.Equal("", GuardianOrderCache.Get("S0001", true)[0]);
			dialog.guardians.items[0].Clicked();
			Assert.Equal(GuardiansDialogState.Editing, dialog.GuardiansDialogState);
			var pick = Under<GuardiansDialogSelectGuardianItem>(dialog.selectGuardian.itemsGrid).First(i => i.GuardianInstance.Id == ids[1]);
			dialog.selectGuardian.OnSelect(pick);
			commands.SendMessage("Editing_Assign");
			Assert.Equal(new[] { ids[1], ids[2], ids[0] }, GuardianOrderCache.Get("S0001", true));

			// each theme has its own band
			Assert.Empty(GuardianOrderCache.Get("S0101", true));
			dialog.Close();
			Player.Run(1);
			OpenGuardiansDialog();
			Assert.Equal(ids[2], GuardiansDialog.Instance.guardians.items[1].GuardianInstance.Id);
		}

		[Fact]
		public void GuardianAlreadyInTheBandIsNotAssignedTwice()
		{
			string[] ids = GiveGuardians("S0001", ("G01", 0, 1), ("G04", 0, 1));
			GuardianOrderCache.Set("S0001", ids);
			var commands = OpenGuardiansDialog();
			GuardiansDialog dialog = GuardiansDialog.Instance;
			dialog.guardians.items[0].Clicked();
			dialog.guardians.SendMessage("Change");
			dialog.selectGuardian.OnSelect(Under<GuardiansDialogSelectGuardianItem>(dialog.selectGuardian.itemsGrid).First(i => i.GuardianInstance.Id == ids[1]));
			commands.SendMessage("Editing_Assign");
			Assert.True(Player.RunUntil(() => Box() != null, 10));
			Assert.Equal(ids, GuardianOrderCache.Get("S0001", true));
		}

		[Fact]
		public void GuardianIsInspectedEvolvedAndReleased()
		{
			string id = GiveGuardians("S0001", ("G01", 100, 5))[0];
			GuardianOrderCache.Set("S0001", new[] { id });
			Grant("Stardust", 60);
			OpenGuardiansDialog();
			GuardiansDialog dialog = GuardiansDialog.Instance;

			dialog.guardians.items[0].Clicked();
			GuardiansDialogGuardianInfo info = dialog.guardianInfo;
			Assert.Equal("Pico", info.nameLabel.text);
			Assert.Equal("Type : Guitar", info.typeLabel.text);
			Assert.Equal("+5%", info.ability_exp_label.text);
			Assert.True(info.evolveButton.activeSelf);

			info.SendMessage("Evolve");
			Settle();
			Assert.Equal("G02", GuardianInstance.Get(id).GuardianId);
			Assert.Equal(10, ServerBalance("Stardust"));
			Assert.Equal(10, ConversionAttribute.From(ConversionKey.Stardust).CurrentAmount);

			info.Set(GuardianInstance.Get(id));
			info.SendMessage("Release");
			Press(0);
			Settle();
			Assert.False(GuardianInstance.Get(id).IsValid);
			Assert.Equal(35, ServerBalance("Stardust"));
			Assert.Equal("You received 25 Melodusts.", Box().message.text);
		}

		[Fact]
		public void GuardianBelowItsFullLevelDoesNotEvolve()
		{
			string id = GiveGuardians("S0001", ("G01", 40, 2))[0];
			Grant("Stardust", 60);
			OpenGuardiansDialog();
			GuardiansDialog.Instance.guardianInfo.Set(GuardianInstance.Get(id));
			GuardiansDialog.Instance.guardianInfo.SendMessage("Evolve");
			Settle();
			Assert.NotNull(Box());
			Assert.Equal("G01", GuardianInstance.Get(id).GuardianId);
			Assert.Equal(60, ServerBalance("Stardust"));
		}

		[Fact]
		public void BandShowsInPreGameAndPlay_AndTheEndOfSongBannerReacts()
		{
			string[] ids = GiveGuardians("S0001", ("G01", 50, 3), ("G04", 0, 1));
			GuardianOrderCache.Set("S0001", ids);
			lock (GameServer.Gate)
				Tables.Get("Inventories").Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("ProductId", "S0001").Set("IncubatingEgg", "Egg-1").Set("HatchExp", 175L));
			Sync();
			UserTheme.LastSelectedTheme = "S0001";

			var preGame = UnityEngine.Object.Instantiate(Resources.Load<GuardiansPreGameManager>("GuardiansPreGameManager"));
			var play = UnityEngine.Object.Instantiate(Resources.Load<GuardiansGameplayManager>("GuardiansGameplayManager"));
			var banner = UnityEngine.Object.Instantiate(Resources.Load<InGameEndTrophy>("InGameEndTrophy"));
			banner.guardiansManager = play;
			Player.Run(1);
			Assert.Equal("Pico", preGame.GuardianNameA.text);
			Assert.Equal("Drummy", preGame.GuardianNameB.text);
			Assert.True(preGame.GuardianListState.activeSelf);
			Assert.Equal("Exp 50%", preGame.GuardianListState.GetComponentInChildren<GuardianEggExpWidget>(true).expLabel.text);
			Assert.True(play.GuardianA.gameObject.activeSelf && play.GuardianB.gameObject.activeSelf);
			Assert.Equal("conversion_Egg-1", play.GuardianEgg.sprite.spriteName);

			bool done = false;
			banner.Show(Record(20, 0, 0), () => done = true);
			Assert.True(banner.allPerfect.activeSelf);
			Assert.True(Player.RunUntil(() => done, 300));
			banner.Show(Record(2, 0, 18, true), () => { });
			Assert.True(banner.fail.activeSelf);
		}

		[Fact]
		public void RewardSpinAfterASongGrantsAndRespinsForAPrice()
		{
			OnlyReward("Stardust", 30);
			Grant("ThapPoint", 20);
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
			Assert.Equal(gems - 5, ServerBalance("ThapPoint"));
			Assert.Equal(gems - 5, AccountPortal.CurrentAccountThapPoint);
			Assert.Equal(60, ServerBalance("Stardust"));
			Assert.True(Player.RunUntil(() => carousel.doneButton.activeSelf, 300));
			carousel.ButtonClose();
			Assert.True(finished);
		}

		[Fact]
		public void RespinWithoutTheGemsOffersTheShop()
		{
			OnlyReward("ThapCoin", 10);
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
			Assert.Equal(coins, ServerBalance("ThapCoin"));
		}

		// The post-game dialog prefab: the band's exp slots (each in its tween) and the egg, the player, the rating and
		// the reward row with its spin.
		static PostGameDialog GivePostGameDialogPrefab()
		{
			PostGameDialog prefab = Resources.Load<PostGameDialog>("PostGameDialog");
			prefab.guardianInstanceGrid = Part<PostGameDialogGuardianInstanceGrid>(prefab);
			for (int i = 0; i < 3; i++)
				Part<PostGameDialogGuardianInstanceItem>(Part<TweenScale>(prefab.guardianInstanceGrid));
			Part<PostGameDialogEggItem>(prefab.guardianInstanceGrid);
			prefab.playerWidget = Part<PostGameDialogPlayerWidget>(prefab);
			prefab.ratingWidget = Part<PostGameDialogRatingWidget>(prefab);
			for (int i = 1; i <= 5; i++)
				Part<PostGameDialogRatingItem>(prefab.ratingWidget).ratingValue = (SongRatingChoice)i;
			prefab.rewardGrid = Part<PostGameDialogRewardGrid>(prefab);
			prefab.rewardGrid.entranceAnimation = Part<TweenScale>(prefab.rewardGrid);
			prefab.rewardGrid.spinAnimator = Part<PostGameDialogRewardGridSpinAnimator>(prefab.rewardGrid);
			prefab.headerAnimation = Part<TweenScale>(prefab);
			prefab.footerAnimation = Part<TweenScale>(prefab);
			prefab.headerAnimation.enabled = prefab.footerAnimation.enabled = false;
			GlobalManager.instance.postGameDialog_prefab = prefab.gameObject;
			return prefab;
		}

		[Fact]
		public void PostGameDialogShowsExpRewardAndRating_AndTheLevelSummaryShowsTheScore()
		{
			OnlyReward("Stardust", 30);
			GivePostGameDialogPrefab();
			TheGame.LevelId = "L9001";
			TheGame.Mode = Lane.lane4;
			TheGame.Difficulty = Difficulty.easy;
			TheGame.PlayRequestId = "play-post";
			string gi = GiveGuardians("S0001", ("G01", 40, 2))[0];
			lock (GameServer.Gate) // the play ticket of the theme and its band, the theme's egg half way
			{
				Tables.Open("OpenPlays", "PlayRequestId").Put(new Item().Set("PlayRequestId", "play-post").Set("AccountId", AccountPortal.CurrentAccountID).Set("ProductId", "L9001")
					.Set("ThemeId", "S0001").Set("GuardianInstanceIds", gi));
				Tables.Open("Inventories", "AccountId", "ProductId").Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("ProductId", "S0001")
					.Set("IncubatingEgg", "Egg-1").Set("HatchExp", 100L));
			}
			HitEval hitEval = Record(18, 2, 0);
			bool next = false;
			PostGameDialog dialog = null;
			new GamePlayScreenScoreSubmit().SubmitScore(hitEval, r => dialog = PostGameDialog.Show(r, hitEval, () => next = true), null);
			Assert.True(Player.RunUntil(() => dialog != null, 600));
			Assert.Equal(gi, dialog.ResultMeta.guardianInstances[0].guardianInstanceId);
			Assert.Equal(40, dialog.ResultMeta.guardianInstances[0].guardianOldExp);
			Assert.Equal(59, dialog.ResultMeta.guardianInstances[0].guardianNewExp);
			Assert.Equal(100, dialog.ResultMeta.egg.eggOldExp);
			Assert.Equal(150, dialog.ResultMeta.egg.eggNewExp);
			Assert.Equal(350, dialog.ResultMeta.egg.hatchExp);
			Assert.Equal(AccountPortal.CurrentAccountExp - 19, dialog.ResultMeta.player.playerOldExp);
			Assert.Equal(150, Theme.Get("S0001").IncubationExp);

			Assert.True(Player.RunUntil(() => dialog.headerAnimation.enabled, 1200));
			Assert.Equal(30, ServerBalance("Stardust"));
			Assert.Equal("Pico", Under<PostGameDialogGuardianInstanceItem>(dialog.guardianInstanceGrid)[0].nameLabel.text);
			Assert.True(Under<PostGameDialogEggItem>(dialog.guardianInstanceGrid)[0].guardianEggWidget.gameObject.activeSelf);
			Under<PostGameDialogRatingItem>(dialog.ratingWidget)[3].SendMessage("OnClicked");
			dialog.SendMessage("Next");
			Settle();
			Assert.True(next);
			lock (GameServer.Gate)
				Assert.Equal(4, Tables.Get("SongRatings").Get("L9001_lane4_easy", AccountPortal.CurrentAccountID).N("Rating"));

			LevelSummaryScreen.cross_record = hitEval.record;
			Player.LoadScene(typeof(LevelSummaryScreen).Name);
			Player.Run(300);
			LevelSummaryScreen summary = UnityEngine.Object.FindObjectOfType<LevelSummaryScreen>();
			Assert.Equal("Test Beat", summary.songName.text);
			Assert.Equal("rank_S", summary.gradeSprite.spriteName);
			summary.SendMessage("Next");
			Assert.True(Player.RunUntil(() => UnityEngine.Object.FindObjectOfType<AdAfterEndGameScreen>() != null, 600));
		}

		[Fact]
		public void TrophyWindowClaimsTheAllTrophyReward_AndTheProfilePagesSortsAndFiltersTrophySets()
		{
			lock (GameServer.Gate)
			{
				Table scores = Tables.Get("AccountScores");
				scores.Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("ProductId_Mode_Difficulty", LeaderboardHelper.Key("L9001", Lane.lane4, Difficulty.easy, false))
					.Set("BestScore", 160000L).Set("BestCombo", 16L).Set("BestPerfect", 16L).Set("BestAccuracy", "1").Set("LastUpdate", "20240101").Set("Clear", 1L).Set("AllCombo", 1L).Set("AllPerfect", 1L));
				for (int i = 1; i <= 20; i++)
				{
					string pid = "T" + i.ToString("00");
					Tables.Get("Products").Put(new Item().Set("ProductId", pid).Set("ProductType", "Level").Set("DisplayName", "Song " + (char)('A' + 20 - i)).Set("Online", "Yes"));
					scores.Put(new Item().Set("AccountId", AccountPortal.CurrentAccountID).Set("ProductId_Mode_Difficulty", LeaderboardHelper.Key(pid, Lane.lane4, Difficulty.easy, false))
						.Set("BestScore", 1000L * i).Set("BestAccuracy", "0.7").Set("LastUpdate", "20240102"));
				}
			}
			Sync();

			// the All-Trophy reward of the song, claimed once
			long coins = ServerBalance("ThapCoin");
			TrophyWindow windowPrefab = Resources.Load<TrophyWindow>("TrophyWindow");
			windowPrefab.priceWidgetTable = Part<PriceWidgetTable>(windowPrefab);
			PriceWidget2 price = windowPrefab.priceWidgetTable.priceWidgetPrefab = Part<PriceWidget2>(windowPrefab);
			price.valueLabel = Part<UILabel>(Part<Transform>(price));
			TrophyWindow window = UnityEngine.Object.Instantiate(windowPrefab);
			AchievementCompleteDialogNewUI achievementPrefab = Resources.Load<AchievementCompleteDialogNewUI>("AchievementCompleteDialogNewUI");
			achievementPrefab.rewardsTable = Part<PriceWidgetTableNewUI>(achievementPrefab);
			PriceWidgetNewUI rewardPrice = achievementPrefab.rewardsTable.priceWidgetPrefab = Part<PriceWidgetNewUI>(achievementPrefab);
			rewardPrice.valueLabel = Part<UnityEngine.UI.Text>(Part<Transform>(rewardPrice));
			GlobalManager.instance.achievementCompleteDialogNewUI_prefab = achievementPrefab.gameObject;
			Player.Run(1);
			window.Set(false, "L9001", Lane.lane4, Difficulty.easy);
			Assert.True(window.clearWidget.IsEarned && window.allComboWidget.IsEarned && window.allPerfectOrThapsterWidget.IsEarned);
			Assert.True(window.result_getRewards.activeSelf);
			window.SendMessage("GetRewardsCallback");
			Settle();
			UnityEngine.Object.FindObjectOfType<AchievementCompleteDialogNewUI>().SendMessage("Close");
			Player.Run(2);
			Assert.Equal(coins + 50, ServerBalance("ThapCoin"));
			Assert.True(window.result_completed.activeSelf);

			// the profile: its trophy sets, two pages of the most played difficulty, sorted by name, filtered
			ProfileScreen prefab = Resources.Load<ProfileScreen>("ProfileScreen");
			prefab.trophiesSetTable = Part<ProfileTrophiesSetTable>(prefab);
			prefab.tabItems = Enumerable.Range(0, 4).Select(i => Part<ProfileScreenTabItem>(prefab)).ToArray();
			for (int i = 0; i < 4; i++)
				prefab.tabItems[i].tab = (ProfileScreenTab)i;
			prefab.tabRoots = Enumerable.Range(0, 4).Select(i => Part<Transform>(prefab).gameObject).ToArray();
			ProfileScreen screen = UnityEngine.Object.Instantiate(prefab);
			ProfileTrophiesSetTable table = screen.trophiesSetTable;
			Assert.True(Player.RunUntil(() => table.pageLabel.text == "1/2", 60));
			table.NextPage();
			Assert.Equal("2/2", table.pageLabel.text);

			ProfileTrophiesSortAndFilter sortAndFilter = UnityEngine.Object.Instantiate(Resources.Load<ProfileTrophiesSortAndFilter>("ProfileTrophiesSortAndFilter"));
			sortAndFilter.listeners = new MonoBehaviour[] { table };
			sortAndFilter.ChangeCompareType(TrophySetCompareType.Name);
			Assert.Equal("1/2", table.pageLabel.text);
			Assert.Equal("Song A", Under<ProfileTrophiesSet>(table).Where(t => t.gameObject.activeSelf).OrderBy(t => t.name).First().meta.name);
			sortAndFilter.SendMessage("Callback_ToggleDifficultyFilter");
			Assert.DoesNotContain(Under<ProfileTrophiesSet>(table), t => t.gameObject.activeSelf);

			screen.tabItems[3].SendMessage("Callback");
			Assert.Equal(ProfileScreenTab.Help, screen.CurrentTab);
			Assert.True(screen.tabRoots[3].activeSelf && !screen.tabRoots[1].activeSelf);
		}

		[Fact]
		public void ShopOffersFreeEggGachaAndVipIncentives()
		{
			foreach (var (type, id, reward) in new[] { (EasyShopType.Egg, "FreeEgg_A", "Egg-1"), (EasyShopType.GuardianGacha, "FreeGacha_A", "Gacha-1o2") })
			{
				EasyShopDialog.Show(type);
				Player.Run(2);
				Settle();
				EasyShopFreeItem free = Under<EasyShopFreeItem>(EasyShopDialog.Instance.itemsGrid).Single(i => i.name == "0_" + id);
				Assert.True(free.getButton.activeSelf);
				free.SendMessage("Call");
				Settle();
				Assert.Equal(1, ServerBalance(reward));
				Assert.Equal(1, CurrencyHelper.GetCurrentAmount(reward));
				Assert.True(free.availableAgainLabel.gameObject.activeSelf);
				EasyShopDialog.Instance.SendMessage("CloseCall");
				Player.Run(2);
			}

			// free VIP after watching the ads the activity asks for
			IncentAdsFreeVIP vip = IncentActivity.Instance.Find<IncentAdsFreeVIP>();
			Assert.Equal(3, vip.SignalMaximum);
			for (int i = 0; i < 3; i++)
				vip.SignalActivityPerformed();
			Assert.True(vip.IsEligibleToGetReward);
			bool claimed = false;
			vip.TryGetReward(ok => claimed = ok);
			Settle();
			Assert.True(claimed);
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
				GameServer.TimeShift = TimeSpan.Zero;
			}
		}
	}
}
