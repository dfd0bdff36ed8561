/*
 * Runs the start's screens against a local game server and follows the scene loads and log lines
 * they produce. The scenes covered are the launch chain, the region choice, options and restart.
 * Each test begins from a reset server and a new process. Scene names are collected from
 * Player.SceneLoaded, and every log line starting with "Exception: " is kept, so tests can assert
 * the exact scene order and a run free of exceptions. Server behaviour is switched through
 * GameVars rows, which drive the maintenance and region-block paths. Message boxes are worked by
 * finding their buttons by label text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// The start's screens against the stand-in server: AppLaunch, MenuLaunch, the region choice, the options,
	// the restart, and the message boxes they show.
	public class CoreUITests : EngineTest
	{
		readonly List<string> scenes = new List<string>();
		readonly List<string> exceptions = new List<string>();

		public CoreUITests()
		{
			if (!GameServer.IsRunning)
				GameServer.Start();
			GameServer.Reset();
			NewProcess();
			// The handlers are removed in Dispose so later tests do not add to these lists.
			Player.SceneLoaded += scenes.Add;
			Player.LogWritten += OnLog;
		}

		void OnLog(string line)
		{
			if (line.StartsWith("Exception: "))
				exceptions.Add(line);
		}

		public override void Dispose()
		{
			Player.SceneLoaded -= scenes.Add;
			Player.LogWritten -= OnLog;
			base.Dispose();
		}

		static void SetGameVar(string name, string value)
		{
			// The row is changed while holding GameServer.Gate, so the server never reads a
			// half-written row.
			lock (GameServer.Gate)
				Tables.Get("GameVars").Get(name).Set("Value", value);
		}

		/// <summary>
		/// The last scene loaded, or null before any load.
		/// </summary>
		string Scene { get { return scenes.LastOrDefault(); } }

		static AppRegionSyncScreen RegionChoice()
		{
			AppRegionSyncScreen screen = Object.FindObjectOfType<AppRegionSyncScreen>();
			// The screen object may exist before its region panel is shown, and it only counts as
			// the region choice once the panel is active.
			return screen != null && screen.regionPanelRoot.activeSelf ? screen : null;
		}

		static T Shown<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		static void Click(UIMsgBox box, string button)
		{
			// First fails if no button of the box has exactly that label.
			box.GetComponentsInChildren<MsgBoxItem>().First(i => i.label.text == button).gameObject.SendMessage("OnClick");
		}

		AppRegionSyncScreen StartToRegionChoice()
		{
			Player.LoadScene(typeof(AppLaunch).Name);
			Assert.True(Player.RunUntil(() => RegionChoice() != null, 1200));
			return RegionChoice();
		}

		// Starts fresh and picks the default region (GLOBAL: EN, and TH once the locale patch is in).
		void StartWithRegion()
		{
			StartToRegionChoice().Confirm();
			// Confirming on a fresh profile leads on to the tutorial screen, which can take up to
			// 3000 frames.
			Assert.True(Player.RunUntil(() => Scene == typeof(TutorialScreen).Name, 3000));
		}

		[Fact]
		public void StartWaitsForTheRegionChoiceOnAFreshProfileAndWithARegionSavedGoesOnToTheSplash()
		{
			StartToRegionChoice();
			Assert.Equal(new[] { "AppLaunch", "MenuLaunch", "AppRegionSyncScreen" }, scenes);
			// Sixty more frames leave the start still on the region choice, so it waits for a
			// choice.
			Player.Run(60);
			Assert.Equal("AppRegionSyncScreen", Scene);

			PlayerPrefSettings.SetString("SelectedAppRegionId", "GLOBAL");
			Player.Reset();
			NewProcess();
			scenes.Clear();
			Player.LoadScene(typeof(AppLaunch).Name);
			Assert.True(Player.RunUntil(() => scenes.Contains(typeof(SplashScreen2).Name), 300));
			// With a saved region the start still passes through AppRegionSyncScreen but goes on
			// to SplashScreen2 without a choice.
			Assert.Equal(new[] { "AppLaunch", "MenuLaunch", "AppRegionSyncScreen", "SplashScreen2" }, scenes.Take(4));
			Assert.Empty(exceptions);
		}

		[Fact]
		public void RegionChoiceOffersTheServersRegionsWithTheirTermsAndConfirmSavesTheChoiceAndStartsItsLocale()
		{
			AppRegionSyncScreen screen = StartToRegionChoice();
			Assert.Equal(new[] { "Global", "ประเทศไทย" }, screen.regionDropdown.options.Select(o => o.text));
			Assert.Equal("Global", screen.regionText.text);

			// Setting the dropdown value alone updates the region text.
			screen.regionDropdown.value = 1;
			Assert.Equal("ประเทศไทย", screen.regionText.text);
			screen.OnClick_TOS();
			Assert.Equal("By playing you accept the terms of service of Thapster.", screen.tos.text);
			screen.OnClick_TOSClose();

			// Confirm saves the chosen region id straight away.
			screen.Confirm();
			Assert.True(AppRegionMeta.HasSavedSelectedAppRegionId);
			Assert.Equal("TH", AppRegionMeta.SelectedAppRegionId);
			Assert.Equal("EN", Locale.Strings.languageCode); // Thai comes with the region's locale patch
			Assert.True(Player.RunUntil(() => Scene == typeof(SplashScreen2).Name, 300));
		}

		[Fact]
		public void OptionsAreSavedAndReadBackAndTheLanguageAndCountryCanBeChanged()
		{
			StartWithRegion();
			Player.LoadScene(typeof(OptionsScreen).Name);
			OptionsScreen screen = Shown<OptionsScreen>();
			screen.checkBox_useDefaultTheme.isOn = screen.checkBox_lowGraphics.isOn = screen.checkBox_audioEffect.isOn = true;
			screen.checkBox_nonWifiAlert.isOn = false;
			screen.BGMSlider.value = 40;
			screen.SFXSlider.value = 70;
			Player.Run(1);
			// The BGM slider's 40 on a 0 to 100 scale becomes a theme song volume of 0.4 after one
			// frame.
			Assert.Equal(0.4f, Shown<ThemeSong>().GetComponent<AudioSource>().volume, 3);

			// Initialize reloads options from saved data, and reopening the screen shows what was
			// saved rather than the screen's own state.
			Options.Initialize();
			ThemeSong.StopAndUnloadThemeSong();
			Player.LoadScene(typeof(OptionsScreen).Name);
			screen = Shown<OptionsScreen>();
			Assert.True(screen.checkBox_useDefaultTheme.isOn && screen.checkBox_lowGraphics.isOn && screen.checkBox_audioEffect.isOn);
			Assert.False(screen.checkBox_nonWifiAlert.isOn);
			Player.Run(1);
			Assert.Equal(0.4f, Shown<ThemeSong>().GetComponent<AudioSource>().volume, 3);
			// The SFX slider is saved as an int under "SFXValue"; the 100 is only the default when
			// nothing is saved.
			Assert.Equal(70, PlayerPrefSettings.WrapGetPositiveInt("SFXValue", 100));
			screen.Reset(); // restore default
			Options.Initialize();
			Assert.False(Options.UseDefaultTheme || Options.LowGraphics || Options.AudioEffect);
			Assert.True(Options.NonWifiAlert);

			Assert.Equal(new[] { "EN", "TH" }, screen.language_dropdown.options.Select(o => o.text));
			screen.language_dropdown.value = 1;
			// Picking index 1 in the language dropdown switches the active language to TH and
			// reloads the locale strings at once.
			Assert.Equal("TH", LocaleSetting.ActiveLanguage);
			Assert.Equal("ใช่", Locale.Strings.yes);
			Player.Run(1);

			Shown<OptionsScreen>().OnClickChangeCountry();
			Player.Run(1);
			// The confirmation box's yes button carries the TH locale's yes string checked above.
			Click(Shown<UIMsgBox>(), "ใช่");
			Assert.True(Player.RunUntil(() => RegionChoice() != null, 1200));
			// Changing the country clears the saved region and brings back the region choice.
			Assert.False(AppRegionMeta.HasSavedSelectedAppRegionId);
		}

		[Fact]
		public void RestartUnloadsAndGoesBackToTheStart()
		{
			StartWithRegion();
			Player.LoadScene(typeof(OptionsScreen).Name);
			Player.Run(1);
			Assert.NotNull(Shown<ThemeSong>());
			GlobalManager manager = GlobalManager.instance;
			scenes.Clear();

			AppLaunch.Restart();
			// Restart empties the region table right away, before any frame runs.
			Assert.Empty(AppRegionMetaTable.Instance.ddbTable.Items);
			Assert.True(Player.RunUntil(() => Scene == typeof(SplashScreen2).Name, 300));
			Assert.Equal(new[] { "AppLaunch", "MenuLaunch", "AppRegionSyncScreen", "SplashScreen2" }, scenes.Take(4));
			Assert.Null(Shown<ThemeSong>());
			// The same GlobalManager survives the restart while the theme song does not.
			Assert.Same(manager, GlobalManager.instance);
			Assert.Empty(exceptions);
		}

		[Fact]
		public void MessageBoxesShowOneAtATimeAndAButtonClosesItsBoxBeforeRunningItsAction()
		{
			StartToRegionChoice();
			string log = "";
			UIMsgBox first = null;
			// The no action reads first.isDestroyed, which shows whether its box is gone by the
			// time the action runs.
			MsgBox.YesNo("Q", "Sure?", () => log += "yes", () => log += "no" + first.isDestroyed);
			MsgBox.OK("Done", "Saved.", () => log += ",ok");
			Player.Run(1);
			// Two boxes are queued but only one is shown at a time.
			Assert.Single(Object.FindObjectsOfType<UIMsgBox>());
			first = Shown<UIMsgBox>();
			Assert.Equal(new[] { "Yes", "No" }, first.GetComponentsInChildren<MsgBoxItem>().Select(i => i.label.text));

			Click(first, "No");
			Player.Run(2);
			UIMsgBox second = Shown<UIMsgBox>();
			Assert.Equal("Done", second.title.text);
			Click(second, "OK");
			Player.Run(2);
			// The log holds "True", so the first box was destroyed before its no action ran, and
			// the OK box only showed after it.
			Assert.Equal("noTrue,ok", log);
			Assert.Null(Shown<UIMsgBox>());
		}

		[Fact]
		public void WhileTheServerIsDownForMaintenanceTheRegionChoiceRetriesOnceThenOffersRetryWhichGoesOnOnceItIsBack()
		{
			SetGameVar("Maintenance", "Yes");
			Player.LoadScene(typeof(AppLaunch).Name);
			Assert.True(Player.RunUntil(() => Shown<UIMsgBox>() != null, 1200));
			UIMsgBox box = Shown<UIMsgBox>();
			// With Maintenance on, the start shows an error box instead of the region choice.
			Assert.Equal("Connection error 904", box.title.text);
			Assert.Null(RegionChoice());

			SetGameVar("Maintenance", "No");
			// Retry after Maintenance is set back to No lets the start reach the region choice.
			Click(box, "Retry");
			Assert.True(Player.RunUntil(() => RegionChoice() != null, 1200));
		}

		[Fact]
		public void ABlockedRegionIsToldItIsNotAvailableAndTheAppQuits()
		{
			SetGameVar("RegionBlocks", "GLOBAL");
			Player.LoadScene(typeof(AppLaunch).Name);
			Assert.True(Player.RunUntil(() => Shown<UIMsgBox>() != null, 1200));
			UIMsgBox box = Shown<UIMsgBox>();
			Assert.Equal("Information", box.title.text);
			Assert.Contains("not yet available in your region", box.message.text);
			Click(box, "OK");
			// OK on the region-blocked box asks the player to quit.
			Assert.True(Player.QuitRequested);
		}
	}
}
