using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// From the app's start to song select, the pre-game dialog, the play of a seeded song (stubs/GameServer/data) with
	// touches on the lanes, and its finish.
	public class GameplayTests : HomeTest
	{
		GamePlayScreen play;

		static T Find<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		// A button's handler, as its UIButtonMessage calls it.
		static void Press(object target, string handler)
		{
			target.GetType().GetMethod(handler, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
		}

		static ProductControl Tile(string productId)
		{
			return Object.FindObjectsOfType<ProductControl>().FirstOrDefault(t => t.ProductId == productId);
		}

		// The app's start, the region chosen, then the home menu's Play and 4 keys easy.
		SongSelectScreen StartToSongSelect()
		{
			StartToHome();
			return ToSongSelect();
		}

		SongSelectScreen ToSongSelect()
		{
			HomeScreen home = Find<HomeScreen>();
			home.PlayCall();
			home.Diff_4Key_Easy();
			Assert.True(Reaches("SongSelectScreen"));
			Player.Run(60);
			return Find<SongSelectScreen>();
		}

		// Song select's second page (the first holds the coming-soon song), the song's tile, and Play in its pre-game dialog.
		GamePlayScreen PlayFromSongSelect(string productId)
		{
			StartToSongSelect();
			return PlayTile(productId);
		}

		GamePlayScreen PlayTile(string productId)
		{
			PlayCall(productId);
			return Playing();
		}

		void PlayCall(string productId)
		{
			NextPageTile(productId).PlayCall();
			Player.Run(10);
			Press(Find<PreGameDialog>(), "PlayCall_Free");
		}

		ProductControl NextPageTile(string productId)
		{
			Find<PageNavigator>().Next();
			Player.Run(60);
			return Tile(productId);
		}

		// The loading screen downloads the song and goes on to the play by itself.
		GamePlayScreen Playing()
		{
			Assert.True(Reaches("PlayLoadingScreen"));
			Assert.True(Reaches("GamePlayScreen"));
			scenes.Clear();
			play = Find<GamePlayScreen>();
			Assert.True(Player.RunUntil(() => play.timer.currentBeat > 0f, 1200));
			return play;
		}

		// Steps frames until the beat the next frame will judge reaches the given beat.
		void StepTo(float beat)
		{
			Assert.True(Player.RunUntil(() => play.timer.currentBeat + 1f / 60f / SequenceData.period >= beat - 0.01f, 2000));
		}

		void Touch(int lane, TouchPhase phase, float lift = 0f)
		{
			Vector3 at = play.tapBarScript.GetTapPosition(lane);
			InputFeed.Touch(1, new Vector2(at.x, at.y + lift), phase);
			Player.Step();
		}

		// The test song's keys: taps on beats 4, 5 and 6, a flick on 7, a chain from 8 (lane 0, then lane 1), a tap on 11.
		void PlayPerfectly()
		{
			for (int lane = 0; lane < 3; lane++)
			{
				StepTo(4f + lane);
				Touch(lane, TouchPhase.Began);
				Touch(lane, TouchPhase.Ended);
			}
			StepTo(7f);
			Touch(1, TouchPhase.Began);
			Touch(1, TouchPhase.Moved, Screen.dpi / 4f);
			Touch(1, TouchPhase.Ended, Screen.dpi / 4f);
			StepTo(8f);
			Touch(0, TouchPhase.Began);
			Player.RunUntil(() => play.timer.currentBeat >= 9.6f, 200);
			Touch(1, TouchPhase.Moved);
			Player.RunUntil(() => play.timer.currentBeat >= 10.3f, 200);
			Touch(1, TouchPhase.Ended);
			StepTo(11f);
			Touch(2, TouchPhase.Began);
			Touch(2, TouchPhase.Ended);
		}

		// The song ends by itself, its result dialog's Next goes on to the summary.
		void ToSummary()
		{
			Assert.True(Player.RunUntil(() => Find<PostGameDialog>() != null, 3000));
			Player.Run(300);
			Press(Find<PostGameDialog>(), "Next");
			Assert.True(Reaches("LevelSummaryScreen"));
			Player.Run(60);
		}

		// The end banners the play shows.
		GameObject[] Banners()
		{
			InGameEndTrophy t = play.endTrophy;
			return new[] { t.fail, t.clear, t.allCombo, t.allPerfect, t.allThapster }.Where(b => b.activeSelf).ToArray();
		}

		[Fact]
		public void SongSelectShowsTheSeededSongsAsTilesInPagesFiltersThemAndOpensDiscover()
		{
			SongSelectScreen screen = StartToSongSelect();
			PageNavigator pages = Find<PageNavigator>();
			Assert.Equal(2, pages.TotalPages);
			Assert.Equal("Coming Up", Tile("L9002").NameLabel.text); // the first page: what is coming soon
			pages.Next();
			Player.Run(60);
			Assert.Null(Tile("L9002"));
			Assert.Equal("Test Beat", Tile("L9001").NameLabel.text);
			Assert.Equal("Neon Run", Tile("L0002").NameLabel.text);
			pages.Previous();
			Player.Run(30);
			Assert.NotNull(Tile("L9002"));
			UICamera.Click(Tab(SongFilter.TopChart));
			Assert.Equal(new[] { "L0002", "L0001" }, screen.lister.filteredProductIds);
			screen.lister.FilterAndSort(SongFilter.All, SongSorting.Name, "neon");
			Assert.Equal(new[] { "L0002" }, screen.lister.filteredProductIds);
			UICamera.Click(Tab(SongFilter.Discover));
			Player.Run(30);
			Assert.True(screen.discoverPanel.gameObject.activeInHierarchy);
			Assert.NotEmpty(Object.FindObjectsOfType<SongSelectDiscoverRowItem>());

			// the side menu's song request opens the song search
			UICamera.Click(Object.FindObjectsOfType<SongSelectMenu>().Single(m => m.type == SongSelectMenuType.YoutubeRequest).gameObject);
			Player.Run(2);
			Assert.NotNull(Find<YoutubeRequest>());
		}

		[Fact]
		public void TheFeaturedTabListsTheFeaturedSongsAndATapOpensItsPreGame()
		{
			StartToSongSelect();
			UICamera.Click(Tab(SongFilter.Featured));
			Player.Run(30);
			SongSelectFeaturedRowItem[] songs = Object.FindObjectsOfType<SongSelectFeaturedRowItem>();
			Assert.Equal(new[] { "L0001", "L0004" }, songs.Select(s => s.productId).OrderBy(id => id));
			UICamera.Click(songs.Single(s => s.productId == "L0001").gameObject);
			Player.Run(10);
			Assert.Equal("First Steps", Find<PreGameDialog>().nameLabel.text);
		}

		static GameObject Tab(SongFilter filter)
		{
			return Object.FindObjectsOfType<SongFilterTab>().Single(t => t.filter == filter).gameObject;
		}

		[Fact]
		public void APerfectRunAndAnAllMissRetryScoreApartAndFinishOnTheSummary()
		{
			PlayFromSongSelect("L9001");
			int exp = AccountPortal.CurrentAccountExp;
			PlayPerfectly();
			Assert.Equal(16, (int)play.hitEval.record.perfect);
			Assert.Equal(16, (int)play.hitEval.record.maxcombo);
			Assert.True(Player.RunUntil(() => Find<PostGameDialog>() != null, 3000)); // the song ended by itself, its score submitted
			Assert.Equal(new[] { play.endTrophy.allPerfect }, Banners());
			Assert.Equal(HitEval.MaxBaseScore, AccountScoresTable.Instance.GetBestScore(false, "L9001", Lane.lane4, Difficulty.easy));
			Assert.True(AccountPortal.CurrentAccountExp > exp);
			Player.Run(300);
			PostGameDialog result = Find<PostGameDialog>();
			Assert.NotEmpty(result.rewardGrid.GetComponentsInChildren<PostGameDialogRewardItem>()); // the reward row, spun
			UICamera.Click(result.ratingWidget.GetComponentsInChildren<PostGameDialogRatingItem>()[3].gameObject); // rated Great
			Press(result, "Next");
			Assert.True(Reaches("LevelSummaryScreen"));
			lock (GameServerStandIn.GameServer.Gate)
				Assert.Equal((long)SongRatingChoice.Great, GameServerStandIn.Tables.Get("SongRatings").Items.Single().N("Rating"));
			Player.Run(90);
			Assert.InRange(int.Parse(Find<LevelSummaryScreen>().totalScore.text), 1, HitEval.MaxBaseScore - 1); // the score counting up
			Player.Run(40);
			Assert.Equal(HitEval.MaxBaseScore.ToString("00000"), Find<LevelSummaryScreen>().totalScore.text);
			Press(Find<LevelSummaryScreen>(), "Replay");
			Player.Run(10);
			Press(Find<PreGameDialog>(), "PlayCall_Free");
			Playing();
			Assert.True(Player.RunUntil(() => Find<PostGameDialog>() != null, 3000)); // no touch: every key missed
			Assert.Equal(new[] { play.endTrophy.fail }, Banners());
			Assert.Equal(16, (int)play.hitEval.record.miss);
			Assert.Equal(0, (int)play.hitEval.record.score);
			Assert.Equal(HitEval.Rank.F, play.hitEval.record.GetRank(false));
			Player.Run(120);
			Press(Find<PostGameDialog>(), "Next");
			Assert.True(Reaches("LevelSummaryScreen"));
			Player.Run(60);
			Press(Find<LevelSummaryScreen>(), "Next");
			Assert.True(Reaches("AdAfterEndGameScreen")); // the ended ad, from the stand-in ad server
			Player.Run(120);
			Press(Find<AdAfterEndGameScreen>(), "NextCall");
			Assert.True(Reaches("SongSelectScreen"));
		}

		// The summary's ad shows after each play, also when the last summary's Done was pressed as soon as its ad closed.
		[Fact]
		public void EachPlaysSummaryShowsItsAdThoughTheLastDoneWasPressedAsItsAdClosed()
		{
			StartToSongSelect();
			for (int round = 0; round < 2; round++)
			{
				PlayTile("L9001");
				ToSummary();
				Assert.True(Player.RunUntil(() => Object.FindObjectsOfType<ZendaToPlayerUIComponent>().Any(c => c.name.Contains("close") && c.callback != null), 600));
				Object.FindObjectsOfType<ZendaToPlayerUIComponent>().First(c => c.name.Contains("close")).callback();
				Press(Find<LevelSummaryScreen>(), "Next");
				Assert.True(Reaches("AdAfterEndGameScreen"));
				Player.Run(120);
				Press(Find<AdAfterEndGameScreen>(), "NextCall");
				Assert.True(Reaches("SongSelectScreen"));
				Player.Run(60);
			}
			lock (GameServer.Gate)
				Assert.Equal(2, Tables.Get("ZendaToEvents").Items.Where(e => e.S("CreativeId") == "CR_IMAGE_SUMMARY" && e.S("PlacementId") == "zt-summary").SelectMany(e => e.SS("Events")).Count(e => e == "Show"));
		}

		// The best of a play in the Thai region (its own leaderboard pool) shows in the song's info.
		[Fact]
		public void AThaiRegionPlaysBestShowsInSongInfo()
		{
			StartToHome("TH");
			ToSongSelect();
			PlayTile("L9001");
			PlayPerfectly();
			ToSummary();
			Press(Find<LevelSummaryScreen>(), "Next");
			Assert.True(Reaches("SongSelectScreen"));
			Player.Run(60);
			NextPageTile("L9001").InfoCall();
			Assert.True(Reaches("SongInfoScreen"));
			Player.Run(60);
			Assert.Equal(HitEval.MaxBaseScore.ToString(), Find<SongInfoControl>().highScore.text);
		}

		// On a device that writes decimals with a comma, a play's accuracy reaches the server and comes back as it was.
		[Fact]
		public void APlaysAccuracyOnACommaDecimalDeviceIsRecordedAsItWas()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				PlayFromSongSelect("L9001");
				for (int lane = 0; lane < 3; lane++)
				{
					StepTo(4f + lane);
					Touch(lane, TouchPhase.Began);
					Touch(lane, TouchPhase.Ended);
				}
				Assert.True(Player.RunUntil(() => Find<PostGameDialog>() != null, 3000));
				Assert.Equal(3f / 16f, AccountScoresTable.Instance.GetBestAccuracy(false, "L9001", Lane.lane4, Difficulty.easy));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		// Home > Options > Calibrate: taps a tenth of a second after the beat; back through the options and song select
		// to the home menu, then a play judges taps as late as that perfect.
		[Fact]
		public void ACalibratedTouchDelayJudgesTheNextPlaysLateTapsPerfect()
		{
			StartToHome();
			Find<HomeScreen>().Options();
			Assert.True(Reaches("OptionsScreen"));
			Find<OptionsScreen>().Calibrate();
			Assert.True(Reaches("CalibrateScreen"));
			Player.Run(2);
			CalibrateScreen calibrate = Find<CalibrateScreen>();
			calibrate.Begin();
			Player.Run(6);
			for (int i = 0; i < 4; i++)
			{
				Player.Run(30);
				calibrate.Tap();
			}
			calibrate.Finish();
			scenes.Clear();
			calibrate.backButton.BackCall();
			Assert.True(Reaches("OptionsScreen"));
			Player.Run(2);
			Find<OptionsScreen>().OnClickBack();
			Assert.True(Reaches("SongSelectScreen"));
			scenes.Clear();
			Press(Find<SongSelectScreen>(), "Back");
			Assert.True(Reaches("HomeScreen"));
			Player.Run(2);
			ToSongSelect();
			PlayTile("L9001");
			for (int lane = 0; lane < 3; lane++)
			{
				StepTo(4f + lane + 0.1f / SequenceData.period);
				Touch(lane, TouchPhase.Began);
				Touch(lane, TouchPhase.Ended);
			}
			Assert.Equal(3, (int)play.hitEval.record.perfect);
		}

		[Fact]
		public void ThePauseMenuResumesAfterACountDownOpensOptionsRestartsAndQuits()
		{
			PlayFromSongSelect("L9001");
			StepTo(2f);
			play.Pause();
			Player.Run(30);
			float paused = play.timer.currentBeat;
			Assert.True(play.pauseMenu.root.activeInHierarchy);
			play.pauseMenu.CallResume();
			Player.Run(60);
			Assert.Equal(paused, play.timer.currentBeat);
			Assert.True(play.gameVis.IsCountingDown);
			Assert.True(Player.RunUntil(() => play.timer.currentBeat > paused, 600));
			play.Pause();
			play.pauseMenu.CallOptions();
			Player.Run(10);
			Press(Find<InGameOption>(), "Done_Clicked");
			Assert.True(Player.RunUntil(() => play.gameVis.IsCountingDown, 60));
			play.Pause();
			play.pauseMenu.CallRestart();
			Player.Run(10);
			Find<PreGameDialog_New>().CloseCall(); // its closing animation ends, then it closes
			Player.Run(30);
			Assert.Null(Find<PreGameDialog_New>());
			play.pauseMenu.CallRestart();
			Player.Run(10);
			PreGameDialog_New restart = Find<PreGameDialog_New>();
			Assert.Equal("Test Beat", restart.songNameText.text);
			restart.speedSlider.value = 2f; // x 2
			restart.SpeedChange();
			restart.ClickNormalToggle(); // classic mode: 4 keys medium
			restart.PlayCall();
			Playing();
			Assert.Equal(2f, TheGame.Speed_Multiplier);
			Assert.Equal(Difficulty.medium, TheGame.Difficulty);
			play.Pause();
			play.pauseMenu.CallQuit();
			Player.Run(10);
			UICamera.Click(Find<UIMsgBox>().GetComponentsInChildren<UIButtonMessage>()[1].gameObject); // Quit
			Assert.True(Reaches("SongSelectScreen"));
		}

		[Fact]
		public void AComingSoonSongAndTheInfoButtonOpenSongInfoWhosePlayButtonStartsAPlay()
		{
			StartToSongSelect();
			Tile("L9002").PlayCall(); // not yet released
			Assert.True(Reaches("SongInfoScreen"));
			Player.Run(30);
			SongInfoControl info = Find<SongInfoControl>();
			Assert.Equal("Coming Up", info.songName.text);
			info.PlayCall();
			Player.Run(10);
			Assert.Null(Find<PreGameDialog>());
			Press(Find<SongInfoScreen>().backButton, "OnClick");
			Assert.True(Reaches("SongSelectScreen"));
			Player.Run(60);
			Find<PageNavigator>().Next();
			Player.Run(60);
			Tile("L9001").InfoCall();
			scenes.Clear();
			Assert.True(Reaches("SongInfoScreen"));
			Player.Run(30);
			Find<SongInfoControl>().PlayCall();
			Player.Run(10);
			Press(Find<PreGameDialog>(), "PlayCall_Free");
			Playing();
		}

		[Fact]
		public void ThePreGameDialogShowsTheSongClosesTogglesDifficultyAndSpeedAndPlays()
		{
			StartToSongSelect();
			Find<PageNavigator>().Next();
			Player.Run(60);
			Tile("L9001").PlayCall();
			Player.Run(10);
			PreGameDialog dialog = Find<PreGameDialog>();
			Assert.Equal("Test Beat", dialog.nameLabel.text);
			Assert.Contains("The Tappers", dialog.artistLabel.text);
			Press(dialog, "CloseCall");
			Player.Run(30);
			Assert.Null(Find<PreGameDialog>());
			Tile("L9001").PlayCall();
			Player.Run(10);
			dialog = Find<PreGameDialog>();
			Press(dialog, "DifficultyToggleCall"); // 4 keys: easy, then hard
			Assert.Equal(Difficulty.hard, TheGame.Difficulty);
			Press(dialog.speedAdjuster, "RightCallback");
			Assert.Equal("x 1.5", dialog.speedAdjuster.label.text);
			Press(dialog, "PlayCall_Free");
			Playing();
			Assert.Equal(Difficulty.hard, TheGame.Difficulty);
			Assert.Equal(1.5f, TheGame.Speed_Multiplier);
		}

		[Fact]
		public void AnAutoPerfectBoughtInPreGameTurnsLateTapsPerfect()
		{
			StartToSongSelect();
			Grant("ThapCoin", 100);
			Find<PageNavigator>().Next();
			Player.Run(60);
			Tile("L9001").PlayCall();
			Player.Run(10);
			PreGameDialog dialog = Find<PreGameDialog>();
			dialog.GetComponentsInChildren<PreGameItem>(true).First(i => i.OriginalConversion.Output.conversionKey == ConversionKey.AutoPerfect).ToggleCall();
			Press(dialog, "PlayCall_Free");
			Playing();
			Assert.Equal(500, AccountPortal.CurrentAccountThapCoin); // bought at the start, of the 600 held
			play.useItemButtonRoot.UseItems(); // the play's button of the items bought
			Player.Run(10);
			foreach (float beat in new[] { 4.2f, 5.2f }) // 0.1 s late: great, unless the item is left
			{
				StepTo(beat);
				Touch((int)beat - 4, TouchPhase.Began);
				Touch((int)beat - 4, TouchPhase.Ended);
			}
			Assert.Equal(2, (int)play.hitEval.record.perfect);
		}

		// The after-game ad screen then offers its reward video (EndGame: 20 coins in the seeds), which pays when
		// watched to its end.
		[Fact]
		public void ATrialOfASongNotOwnedEndsInTheTrialEndDialogThenTheAfterGameRewardVideoPays()
		{
			PlayFromSongSelect("L0003"); // not free, not owned: 4 keys easy offers a trial
			Assert.Equal("trial", TheGame.Currency);
			Assert.True(Player.RunUntil(() => Find<TrialEndDialog>() != null, 600));
			Player.Run(2);
			TrialEndDialog dialog = Find<TrialEndDialog>();
			Assert.Equal("Monsoon", dialog.songName.text);
			Assert.True(play.timer.isPausing);
			Press(dialog, "CloseCall");
			Assert.True(Reaches("AdAfterEndGameScreen"));
			Player.Run(2);
			AdAfterEndGameScreen screen = Find<AdAfterEndGameScreen>();
			Assert.True(Player.RunUntil(() => screen.ignoreIncentAd.activeSelf, 600)); // its video cached
			long coins = AccountPortal.CurrentAccountThapCoin;
			screen.incentAd.TryShowCachedVideo(); // the watch button
			Assert.True(Player.RunUntil(() => Find<IncentAdRewardDialog>() != null, 1200));
			Settle();
			Assert.Equal("+20", Find<IncentAdRewardDialog>().rewardAmountLabel.text);
			Assert.Equal(coins + 20, AccountPortal.CurrentAccountThapCoin);
			Assert.Equal(coins + 20, ServerBalance("ThapCoin"));
			lock (GameServer.Gate) // the view's events, stored under the after-game placement
				Assert.Equal(new[] { "zt-endgame" }, Tables.Get("ZendaToEvents").Items.Where(e => e.S("CreativeId").StartsWith("CR_INCENT")).Select(e => e.S("PlacementId")).Distinct());
		}

		// Video Beat's background video comes from the stand-in YouTube: it is the play's media (the song as long as the
		// video), the play is judged from touches and finishes; the replay takes the cached video.
		[Fact]
		public void TheYoutubeSongPlaysWithItsDownloadedVideoAndItsReplayTakesTheCachedOne()
		{
			int watched = 0;
			System.Action<string> count = s => { if (s == "watch") System.Threading.Interlocked.Increment(ref watched); };
			GameServer.Handled += count;
			PlayFromSongSelect("L9003");
			Assert.True(play.timer.IsVideoMedia);
			Assert.Equal(6f, play.timer.Media.Length);
			PlayPerfectly();
			Assert.Equal(16, (int)play.hitEval.record.perfect);
			ToSummary();
			Press(Find<LevelSummaryScreen>(), "Replay");
			Player.Run(10);
			Press(Find<PreGameDialog>(), "PlayCall_Free");
			Playing();
			GameServer.Handled -= count;
			Assert.True(play.timer.IsVideoMedia);
			Assert.Equal(1, watched);
		}

		// A video the stand-in YouTube does not list, and a song file taken away from the server (404): each loading
		// offers Retry or Cancel, and Retry once the file is back plays.
		[Fact]
		public void AnUnknownVideoAndAMissingSongFileOfferRetryOrCancelAndRetryPlaysOnceTheFileIsBack()
		{
			lock (GameServer.Gate)
				Tables.Get("Products").Get("L9003").Set("BackgroundVideoYoutubeId", "yt-unknown");
			StartToSongSelect();
			PlayCall("L9003");
			Assert.True(Reaches("PlayLoadingScreen"));
			Assert.True(Player.RunUntil(() => Find<UIMsgBox>() != null, 6000)); // tried twice
			Assert.Equal("Cannot download the song", Box().title.text);
			Assert.False(scenes.Contains("GamePlayScreen"));
			UICamera.Click(Find<UIMsgBox>().GetComponentsInChildren<UIButtonMessage>()[1].gameObject); // Cancel
			scenes.Clear();
			Assert.True(Reaches("SongSelectScreen"));
			Player.Run(60);
			string file = Path.Combine(GameServer.DataPath, "files", "thapster-local-sequence", "testbeat.mid");
			File.Move(file, file + ".away");
			try
			{
				PlayCall("L9001");
				Assert.True(Player.RunUntil(() => Find<UIMsgBox>() != null, 6000));
			}
			finally
			{
				File.Move(file + ".away", file);
			}
			UICamera.Click(Find<UIMsgBox>().GetComponentsInChildren<UIButtonMessage>()[0].gameObject); // Retry
			Playing();
		}

		// Neon Run, a paid song, is bought with gems in its song info, and refused while the wallet holds too few.
		[Fact]
		public void APaidSongIsBoughtInSongInfoWithEnoughGemsAndRefusedWithout()
		{
			StartToSongSelect();
			NextPageTile("L0002").InfoCall();
			Assert.True(Reaches("SongInfoScreen"));
			Player.Run(30);
			SongInfoControl info = Find<SongInfoControl>();
			info.BuyCall();
			Press(1); // Buy, with 10 gems of its 25
			Wait(() => Box()?.title.text == "TP"); // not enough
			Press(1);
			Assert.False(InventoryTable.Instance.HasProduct("L0002"));
			Grant("ThapPoint", 15);
			info.BuyCall();
			Press(1);
			Settle();
			Assert.True(InventoryTable.Instance.HasProduct("L0002"));
			Assert.Equal(0, AccountPortal.CurrentAccountThapPoint);
		}
	}
}
