/*
 * Tests drive the game's debug scenes through the engine's Player: the test centre's VIP reset
 * against the game server, and the locale CSV selector reading CSV files from a temporary working
 * directory. Each test records loaded scene names and log lines through handlers hooked in the
 * constructor and unhooked in Dispose before the base reset. Tests that need an account start the
 * server, load AppLaunch then DebugTools, and choose the default region before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The debug tools: the test centre dialog's resets and the locale CSV selector.
	public class DebugToolsTests : EngineTest
	{
		/// <summary>
		/// Scene names in load order, as Player.SceneLoaded reports them; RunUntil conditions poll
		/// it to wait for a scene.
		/// </summary>
		readonly List<string> scenes = new List<string>();
		/// <summary>
		/// Log lines as written; the tests assert that none starts with "Exception: ".
		/// </summary>
		readonly List<string> log = new List<string>();

		public DebugToolsTests()
		{
			// The base constructor has already run, so the lists hold only what this test's own
			// steps produce.
			Player.SceneLoaded += scenes.Add;
			Player.LogWritten += log.Add;
		}

		public override void Dispose()
		{
			// Each test instance has its own lists; a delegate built from the same list's Add
			// compares equal, so these removals detach exactly what the constructor attached.
			Player.SceneLoaded -= scenes.Add;
			Player.LogWritten -= log.Add;
			// Runs last, so Player.Reset happens after the handlers are gone.
			base.Dispose();
		}

		[Fact]
		public void TestCentreVipResetEndsThePassOnTheServerAndInTheGame()
		{
			GameServer.Reset();
			GameServer.Start();
			Player.LoadScene("AppLaunch");
			Player.LoadScene("DebugTools"); // the GlobalManager stays; the start goes no further
			ChooseDefaultRegion();
			// The server row is written under GameServer.Gate, with the expiry an hour ahead
			// (UnixNow + 3600); the Sync below carries it to the client so IsActive is true.
			lock (GameServer.Gate)
				Accounts.Table.Get(AccountPortal.CurrentAccountID).Set("VIPExpire", GameServer.UnixNow + 3600);
			Sync();
			Assert.True(VIPManagerInstance.Instance.IsActive());

			TestCenterDialog.Show();
			// SendMessage calls the dialog's handler by name, as its button would.
			UnityEngine.Object.FindObjectOfType<TestCenterDialog>().SendMessage("ResetVIPButton");
			Settle();
			Assert.False(VIPManagerInstance.Instance.IsActive());
			lock (GameServer.Gate)
				Assert.True(Accounts.Table.Get(AccountPortal.CurrentAccountID).N("VIPExpire") <= GameServer.UnixNow);
			Assert.Equal("Success", UnityEngine.Object.FindObjectOfType<UIMsgBox>().title.text);
		}

		// on a fresh profile, and on a played one, which keeps its region and account
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CsvSelectorLoadsTheChosenCsvIntoItsLocaleThenOpensOptions(bool played)
		{
			// Stays null on a fresh profile and is compared only for the played one.
			string account = null;
			if (played)
			{
				GameServer.Reset();
				GameServer.Start();
				Player.LoadScene("AppLaunch");
				Player.LoadScene("DebugTools");
				ChooseDefaultRegion();
				account = AccountPortal.CurrentAccountID;
				// The same reset as the base constructor, but the saved-data folder is kept, so
				// the run resembles a relaunch on the played profile.
				Player.Reset();
				NewProcess();
				LocaleSetting.SetLocaleStrings(null);
			}
			string dir = Path.Combine(Path.GetTempPath(), "csv-selector-" + Environment.ProcessId);
			Directory.CreateDirectory(Path.Combine(dir, "App", "Localization"));
			// "\\n" writes a backslash and an n into the file; the assertion on connectionError
			// expects the selector to turn it into a real line break.
			File.WriteAllLines(Path.Combine(dir, "App", "Localization", "en.csv"), new[] { "languageCode,EN", "ok,Fine", "connectionError,No line.\\nTry again." });
			// A second file, so the choice must go by the button labelled en.csv.
			File.WriteAllLines(Path.Combine(dir, "App", "Localization", "old.csv"), new[] { "languageCode,EN", "ok,Old" });
			string cwd = Directory.GetCurrentDirectory();
			// The files sit under App/Localization of this directory; the previous directory is
			// restored in finally even when a step throws.
			Directory.SetCurrentDirectory(dir);
			try
			{
				Player.LoadScene("CSVSelectorController"); // its own start, as the launcher loads it
				Player.Run(1);
				// Single throws unless exactly one button carries that label.
				UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.GetComponentInChildren<Text>().text == "en.csv").onClick.Invoke();
				UnityEngine.Object.FindObjectOfType<CSVSelectorController>().OnSelect();
			}
			finally
			{
				// Restored before the delete, so the directory removed is no longer the current
				// one.
				Directory.SetCurrentDirectory(cwd);
				Directory.Delete(dir, true);
			}
			LocaleStrings english = GlobalManager.instance.supportedLocalString_prefabs.Single(l => l.languageCode == "EN");
			Assert.Equal("Fine", english.ok);
			Assert.Equal("No line.\nTry again.", english.connectionError);
			Assert.True(Player.RunUntil(() => scenes.Contains("OptionsScreen"), 5));
			Player.Run(2);
			Assert.DoesNotContain(log, l => l.StartsWith("Exception: "));
			if (played)
				Assert.Equal(account, AccountPortal.CurrentAccountID);
			else
			{
				// a region with no entry of its own: Options' Back to song select, then its Escape to the home menu
				UnityEngine.Object.FindObjectOfType<OptionsScreen>().OnClickBack();
				Assert.True(Player.RunUntil(() => scenes.Contains("SongSelectScreen"), 600));
				Player.Run(60);
				InputFeed.Press(KeyCode.Escape);
				Assert.True(Player.RunUntil(() => scenes.Contains("HomeScreen"), 600));
				Player.Run(60);
				Assert.DoesNotContain(log, l => l.StartsWith("Exception: "));
			}
		}

		[Fact]
		public void CsvSelectorPreviewHidesTheUiRootAndCancelShowsItAgain()
		{
			Player.LoadScene("CSVSelectorController");
			Player.Run(1);
			var selector = UnityEngine.Object.FindObjectOfType<CSVSelectorController>();
			selector.CallCSVPreview();
			// GameObject.Find returns only active objects, so null here means the UI root is
			// hidden.
			Assert.Null(GameObject.Find("UI Root"));
			selector.OnCancel();
			Assert.NotNull(GameObject.Find("UI Root"));
			Assert.False(selector.CSVSelectorObject.activeSelf);
		}
	}
}
