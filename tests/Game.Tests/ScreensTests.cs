/*
 * Tests of the tutorial, credits, quit prompt, calibration and serial-code screens, each reached
 * from a fresh AppLaunch through the scene names recorded by HomeTest. StartTo waits for the
 * region panel to be active and confirms the default region. Reach then clears the scene list and
 * waits for the scene named after T, so each wait only counts scenes loaded after it begins. Every
 * test except the first sets Tutorial_FirstTime to false to go straight home; the first test
 * leaves the flag alone and reaches TutorialScreen.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// The tutorial, credits, calibration and serial screens, reached from the app's start as a new user does.
	public class ScreensTests : HomeTest
	{
		// A fresh start up to the region choice, confirmed with the default region; then on to the given scene.
		T StartTo<T>() where T : Object
		{
			Player.LoadScene(typeof(AppLaunch).Name);
			Assert.True(Player.RunUntil(() => Object.FindObjectOfType<AppRegionSyncScreen>() != null && Object.FindObjectOfType<AppRegionSyncScreen>().regionPanelRoot.activeSelf, 1200));
			Object.FindObjectOfType<AppRegionSyncScreen>().Confirm();
			return Reach<T>();
		}

		T Reach<T>() where T : Object
		{
			// Clearing first keeps a scene loaded in an earlier step from satisfying this wait.
			// The scene name must equal T's type name.
			scenes.Clear();
			Assert.True(Player.RunUntil(() => scenes.Contains(typeof(T).Name), 6000));
			// Two more steps give the new scene's objects time to initialise before
			// FindObjectOfType looks for them.
			Player.Run(2);
			return Object.FindObjectOfType<T>();
		}

		[Fact]
		public void FirstRunOffersTheTutorialWhoseEndGrantsItsAchievementOnce_AndTheNextRunGoesHome()
		{
			TutorialScreen tutorial = StartTo<TutorialScreen>();
			Assert.True(tutorial.confirm.activeSelf);
			tutorial.Skip();
			HomeScreen home = Reach<HomeScreen>();

			home.HowToPlay();
			tutorial = Reach<TutorialScreen>();
			Assert.True(tutorial.confirm.activeSelf);
			tutorial.Accept();
			long coins = ServerBalance("ThapCoin");
			// Twenty-three Next calls stay short of the end, so no achievement dialog appears yet;
			// the twenty-fourth call ends the tutorial.
			for (int i = 0; i < 23; i++)
				tutorial.Next();
			Player.Run(10);
			Assert.Null(Object.FindObjectOfType<AchievementCompleteDialogNewUI>());
			tutorial.Next();
			Settle();
			Object.FindObjectOfType<AchievementCompleteDialogNewUI>().SendMessage("Close"); // its close button
			home = Reach<HomeScreen>();
			// Ending the tutorial adds 100 ThapCoin on the server; the balance is read under
			// GameServer.Gate before and after.
			Assert.Equal(coins + 100, ServerBalance("ThapCoin"));
			Assert.True(AccountAchievementsTable.Instance.IsCompleted("Tutorial_BasicGamePlay"));

			home.HowToPlay();
			// Once the tutorial is completed, opening it again skips the confirm prompt.
			Assert.False(Reach<TutorialScreen>().confirm.activeSelf);

			// A new process and a fresh AppLaunch; because Reach clears the list, the
			// DoesNotContain check covers only this launch.
			NewProcess();
			Player.LoadScene(typeof(AppLaunch).Name);
			Reach<HomeScreen>();
			Assert.DoesNotContain(typeof(TutorialScreen).Name, scenes);
		}

		[Fact]
		public void CreditsGoBackHome()
		{
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			StartTo<HomeScreen>().Credits();
			Reach<CreditsScreen>().backButton.BackCall();
			Reach<HomeScreen>();
		}

		[Fact]
		public void BackAtHomeAsksThenQuitQuits()
		{
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			StartTo<HomeScreen>();
			InputFeed.Press(KeyCode.Escape);
			Wait(() => Box() != null);
			Assert.Equal("Quit?", Box().title.text);
			Press(0);
			Assert.True(Player.RunUntil(() => Player.QuitRequested, 600));
		}

		[Fact]
		public void CalibrationKeepsTheTapsMeanLatenessAsTheTouchDelay_EarlyTapsGiveNone_ResetClearsIt()
		{
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			StartTo<HomeScreen>().Options();
			Reach<OptionsScreen>().Calibrate();
			CalibrateScreen screen = Reach<CalibrateScreen>();
			screen.Begin();
			Player.Run(6);
			for (int i = 0; i < 4; i++)
			{
				Player.Run(30);
				screen.Tap(); // a tenth of a second after each beat
			}
			screen.Finish();
			// The mean of the four latenesses, 0.1 s each, becomes TouchDelay and is also stored
			// under TouchDelaySecond.
			Assert.Equal(0.1f, Calibrate.TouchDelay, 3);
			Assert.Equal(0.1f, PlayerPrefSettings.GetFloat("TouchDelaySecond", 0f), 3);
			Assert.True(Calibrate.WasCalibrated);

			screen.Begin();
			Player.Run(27);
			screen.Tap(); // before the beat
			screen.Finish();
			// A tap before the beat gives a delay of 0, never a negative delay.
			Assert.Equal(0f, Calibrate.TouchDelay);

			screen.Begin();
			Player.Run(36);
			screen.Tap();
			screen.Finish();
			screen.Reset();
			// Reset after a calibration brings TouchDelay back to 0.
			Assert.Equal(0f, Calibrate.TouchDelay);
			screen.backButton.BackCall();
			Reach<OptionsScreen>();
		}

		[Fact]
		public void SerialCodeGrantsItsRewardOnce_WrongAndEmptyCodesAreRefused()
		{
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			StartTo<HomeScreen>().Options();
			Reach<OptionsScreen>().Serial();
			SerialScreen screen = Reach<SerialScreen>();
			long coins = ServerBalance("ThapCoin");

			// Submits a code and reads the reply box's message before pressing its first button,
			// which closes the box, then settles.
			string Submit(string code)
			{
				screen.input.text = code;
				screen.Submit();
				Assert.True(Player.RunUntil(() => Object.FindObjectOfType<UIMsgBox>() != null, 3000));
				UIMsgBox box = Object.FindObjectOfType<UIMsgBox>();
				string answer = box.message.text;
				box.GetComponentInChildren<MsgBoxItem>().GetComponentInChildren<UIButtonMessage>().SendMessage("OnClick");
				Settle();
				return answer;
			}

			Assert.Equal("You received 500 Coins.", Submit("welcome500"));
			Assert.Equal(coins + 500, ServerBalance("ThapCoin"));
			// The same code in upper case is answered as already used, so codes are matched
			// without regard to case.
			Assert.Equal("This serial code has already been used.", Submit("WELCOME500"));
			Assert.Equal("This serial code is not valid.", Submit(""));
			// The repeated code and the empty code both leave the balance at the first grant's
			// +500.
			Assert.Equal(coins + 500, ServerBalance("ThapCoin"));
			screen.backButton.BackCall();
			Reach<OptionsScreen>();
		}
	}
}
