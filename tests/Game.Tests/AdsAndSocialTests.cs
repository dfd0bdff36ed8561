using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// Ads (ZendaTo through the ad-network layer), analytics, push, Facebook sign-in, leaderboards, song requests
	// and ratings, and the song tiles' social gates, against the stand-in server.
	public class AdsAndSocialTests : HomeTest
	{
		/// <summary>
		/// The id that sign-in links to in these tests; both the client's connected id and the
		/// server's Accounts row are compared with it.
		/// </summary>
		const string LocalFacebookId = "100000000000001";

		readonly List<string> log = new List<string>();

		public AdsAndSocialTests()
		{
			Player.LogWritten += log.Add;
		}

		public override void Dispose()
		{
			// A fresh log.Add delegate still unhooks the one added in the constructor, since
			// delegates compare equal by target and method.
			Player.LogWritten -= log.Add;
			Environment.SetEnvironmentVariable("PLUGINS_SETTINGS", null);
			base.Dispose();
		}

		/// <summary>
		/// Presses an ad button by calling its callback, matching on part of its name. It first
		/// waits until such a component has a callback, since a component may be found before it
		/// takes presses.
		/// </summary>
		static void ClickAdButton(string name)
		{
			Wait(() => UnityEngine.Object.FindObjectsOfType<ZendaToPlayerUIComponent>().Any(c => c.name.Contains(name) && c.callback != null));
			UnityEngine.Object.FindObjectsOfType<ZendaToPlayerUIComponent>().First(c => c.name.Contains(name)).callback();
		}

		static Item Row(string table, string hash, string range = null)
		{
			lock (GameServer.Gate)
				return Tables.Get(table) == null ? null : Tables.Get(table).Get(hash, range);
		}

		[Fact]
		public void TheSplashAndEndOfSongAdsShowAnImageAndAVideoThenGoOnToTheirNextScenes()
		{
			StartToHome();

			Player.LoadScene(typeof(AdSplashScreen).Name);
			Wait(() => UnityEngine.Object.FindObjectOfType<ZendaToImagePlayer>() != null);
			ClickAdButton("close");
			// StartToHome already loaded the home screen once, so a second HomeScreen entry in
			// scenes shows the closed ad went on.
			Assert.True(Player.RunUntil(() => scenes.Count(s => s == "HomeScreen") == 2, 1200));

			Player.LoadScene(typeof(AdEndGameScreen).Name);
			Wait(() => UnityEngine.Object.FindObjectOfType<ZendaToVideoPlayer>() != null);
			Player.Run(330);   // it may be skipped after 5 s
			ClickAdButton("Skip");
			ClickAdButton("close");
			Assert.True(Reaches(typeof(LevelSummaryScreen).Name));
		}

		[Fact]
		public void AnAdsEventsAreLoggedAndUploadedWhenItEnds()
		{
			StartToHome();
			bool done = false;
			AdNetwork.ShowAd(AdLocation.Splash, false, () => done = true, 0f, true);
			Wait(() => UnityEngine.Object.FindObjectOfType<ZendaToImagePlayer>() != null);
			Player.Run(90); // its image takes clicks after 0.5 s, its close button after 1 s
			// mouse clicks as the player's Update reads them: the image opens its link, the close button closes it
			foreach (string clicked in new[] { "Image", "close" })
			{
				// Puts the mouse at the centre of the named GUITexture's screen rect, releases
				// button 0 and runs one frame so the release is read before the next click.
				InputFeed.mousePosition = UnityEngine.Object.FindObjectsOfType<GUITexture>().First(g => g.name.Contains(clicked)).GetScreenRect().center;
				InputFeed.ReleaseMouseButton(0);
				Player.Run(1);
			}
			Assert.Contains("OpenURL: https://www.example.com/", log);
			Func<List<string>> uploaded = () =>
			{
				lock (GameServer.Gate)
					return Tables.Open("ZendaToEvents", "EventId").Items.Where(e => e.S("CreativeId") == "CR_IMAGE" && e.S("PlacementId") == "zt-splash").SelectMany(e => e.SS("Events")).ToList();
			};
			// One image click and one close give these eight events. Waiting on both done and the
			// count keeps the assertions off a partial upload.
			Wait(() => done && uploaded().Count == 8);
			Assert.Equal(new[] { "Click", "Click_ImageLink", "Click_ImageLink_Unique", "Click_Unique", "Close", "Close_Image", "Show", "ShowImage" }, uploaded().OrderBy(e => e));
			// An empty local log folder shows that no event file was left behind after the upload.
			Assert.Empty(Directory.GetFiles(Meldania.Engine.Cache.MeldaniaCache.GetFullCachePath(ZendaToEventLogFile.LOG_FOLDER_RELATIVE)));
		}

		[Fact]
		public void SubscribingToPushRecordsTheDeviceOnTheServerAndThanksThePlayer()
		{
			StartToHome();
			PushNotificationService.Subscribe(true);
			Wait(() => PushNotiSettings.IsUserSubscribed);
			Assert.Equal("Yes", Row("NotiSubscriptions", AccountPortal.CurrentAccountID).S("Subscribe"));
			Press(0);   // the thank-you box

			oneSigSyncResponse status = null;
			NotiTableTransaction.CheckStatus(r => status = r);
			Wait(() => status != null);
			Assert.True(status.isSub);
		}

		[Fact]
		public void WithoutAPushIdSubscribingFailsAndGivesTheButtonBack()
		{
			string settings = Path.Combine(Application.persistentDataPath, "plugins.json");
			File.WriteAllText(settings, "{ \"oneSignal\": { \"playerId\": \"\" } }");
			// Set before StartToHome so the empty playerId is in force from the start.
			Environment.SetEnvironmentVariable("PLUGINS_SETTINGS", settings);
			StartToHome();
			bool failed = false;
			PushNotificationService.Subscribe(true, null, null, () => failed = true);
			// Checked right after Subscribe with no wait, so the failure callback must run within
			// that call.
			Assert.True(failed);
			Assert.False(PushNotiSettings.IsUserSubscribed);
		}

		// The home screen's Facebook button.
		FacebookSignIn SignIn()
		{
			FacebookSignIn button = UnityEngine.Object.FindObjectOfType<HomeScreen>().facebookSignin;
			button.SignInFacebook();
			Wait(() => FacebookConnect2.IsConnected && !button.processing);
			// Runs until no database transaction is pending, so the sign-in's rows are written
			// before callers read them. Its result is not checked, so after 600 steps the caller
			// goes on anyway.
			Player.RunUntil(() => !DatabaseHubWorker.HasTransaction, 600);
			return button;
		}

		[Fact]
		public void FacebookSignInFromTheHomeLinksTheAccountAndSignOutShowsTheGuestAgain()
		{
			StartToHome();
			string guest = AccountPortal.CurrentAccountID;
			FacebookSignIn button = SignIn();
			Assert.Equal(LocalFacebookId, AccountPortal.CurrentAccountConnectedFacebookID);
			Assert.Equal(LocalFacebookId, Row("Accounts", AccountPortal.CurrentAccountID).S("FacebookId"));
			Assert.Equal(LeaderboardControl.LeaderboardType.Friends, LeaderboardControl.PreferredLeaderboard);
			Assert.EndsWith("Local Player", button.displayName.playerName.text);
			Assert.False(button.signInFacebook.activeSelf);

			button.SignOut();
			Wait(() => !button.processing);
			Assert.False(FacebookConnect2.IsConnected);
			Assert.NotEqual(guest, AccountPortal.CurrentAccountID);
			Assert.True(button.signInFacebook.activeSelf);
			Assert.False(button.signOut.activeSelf);
			Assert.EndsWith(ClientSettings.GetCurrentAccountDisplayName(true), button.displayName.playerName.text);
			Assert.StartsWith("Guest", ClientSettings.GetCurrentAccountDisplayName(true));
		}

		// A name with the characters a query is split on reaches the server whole.
		[Fact]
		public void AFacebookNameWithAnAmpersandReachesTheServerWhole()
		{
			string settings = Path.Combine(Application.persistentDataPath, "plugins.json");
			// '+' is there as well because form decoding turns it into a space. The server row and
			// the shown name must both keep the name exactly.
			File.WriteAllText(settings, "{ \"facebook\": { \"name\": \"Tom & Jerry+1\" } }");
			Environment.SetEnvironmentVariable("PLUGINS_SETTINGS", settings);
			StartToHome();
			FacebookSignIn button = SignIn();
			Assert.Equal("Tom & Jerry+1", Row("Accounts", AccountPortal.CurrentAccountID).S("DisplayName"));
			Assert.EndsWith("Tom & Jerry+1", button.displayName.playerName.text);
		}

		[Fact]
		public void ThePreGameLeaderboardShowsTheFriendsBestScoresThenTheGlobalRanking()
		{
			lock (GameServer.Gate) // the seeded players' scores of L0001, on the playable test song
			{
				// Copies each seeded L0001 4-key easy score to L9001 for the same account. ToList
				// takes a snapshot first, since the loop puts into the table it reads.
				foreach (Item score in Tables.Get("AccountScores").Items.Where(i => i.S("ProductId_Mode_Difficulty") == "global:L0001_4key_easy").ToList())
					Tables.Get("AccountScores").Put(new Item().Set("AccountId", score.S("AccountId")).Set("ProductId_Mode_Difficulty", "global:L9001_4key_easy").Set("BestScore", score.N("BestScore")));
			}
			StartToHome();
			SignIn();
			TheGame.Mode = Lane.lane4;
			TheGame.Difficulty = Difficulty.easy;
			PreGameDialog.Show("L9001", false);
			LeaderboardControl board = PreGameDialog.Instance.leaderboardControl;
			// Waiting on the row count also waits for the friends board to load; the global board
			// below has one row more.
			Wait(() => Rows().Length == 2);
			Assert.Equal(LeaderboardControl.LeaderboardType.Friends, board.currentShow);
			Assert.Equal(new[] { "1 Alice 91000", "2 Bob 75000" }, Rows());
			UICamera.Click(board.GetComponentInChildren<LeaderboardSuggestFriend>().gameObject); // the "invite more friends" row
			Assert.Contains(log, l => l.StartsWith("Facebook apprequests: {\"request\""));

			board.ToggleGlobal();
			Wait(() => Rows().Length == 3);
			Assert.Equal(new[] { "1 Alice 91000", "2 Bob 75000", "3 Chen 52000" }, Rows());
		}

		static string[] Rows()
		{
			// Empty score labels mark unused rows and are left out. Rows are sorted as strings so
			// find order doesn't matter; that keeps rank order only while ranks have one digit, as
			// "10 …" sorts before "2 …".
			return UnityEngine.Object.FindObjectsOfType<LeaderboardItemControl>().Where(i => i.scoreLabel.text != "")
				.Select(i => i.rankLabel.text + " " + i.nameLabel.text + " " + i.scoreLabel.text).OrderBy(r => r).ToArray();
		}

		// The song request (what song select's request menu opens): words typed and Return list the videos holding them;
		// a vote for one is taken.
		[Fact]
		public void TheSongRequestSearchFindsTheVideosOfTheWords()
		{
			StartToHome();
			YoutubeRequest request = GlobalManager.instance.CreateYoutubeRequest();
			Player.Run(2);
			request.input.text = "city lights";
			request.input.selected = true;
			InputFeed.Press(KeyCode.Return);
			Wait(() => UnityEngine.Object.FindObjectsOfType<YoutubeRequestItem>().Length > 0);
			YoutubeRequestItem found = UnityEngine.Object.FindObjectsOfType<YoutubeRequestItem>().Single();
			Assert.Equal("City Lights", found.name.text);
			Assert.Equal("Night Harbor", found.channel.text);
			found.ClickVote(); // its vote button
			Wait(() => found.alreadyVoteRoot.activeSelf);
		}

		[Fact]
		public void ASongSelectTileAsksForFacebookFirstAndItsOkOpensTheProfile()
		{
			lock (GameServer.Gate)
				Tables.Get("Products").Get("L0002").Set("RequireFacebook", "Yes");
			StartToHome();
			HomeScreen home = UnityEngine.Object.FindObjectOfType<HomeScreen>();
			home.PlayCall();
			home.Diff_4Key_Easy();
			Assert.True(Reaches("SongSelectScreen"));
			Player.Run(60);
			UnityEngine.Object.FindObjectOfType<PageNavigator>().Next(); // the second page holds the song
			Player.Run(60);
			UnityEngine.Object.FindObjectsOfType<ProductControl>().Single(t => t.ProductId == "L0002").PlayCall();
			Wait(() => Box() != null);
			Assert.Equal("Sign in with Facebook to play this song.", Box().message.text);
			Press(0);
			Assert.True(Reaches("ProfileScreen"));
		}
	}
}
