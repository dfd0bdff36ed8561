using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// The play field as the gameplay scene holds it, playing the project's test song (stubs/GameServer/data).
	public class GameplayTests : EngineTest
	{
		static readonly string repo = FindRepo();

		static string FindRepo()
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Game.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		Gameplay_Timer timer;
		InputManager input;
		TapBarScript tapBar;
		HitEval hitEval;
		LineGameVis vis;
		int finger;

		void BuildPlayField()
		{
			TheGame.Set4KeyEasy();
			SequenceData.Start();
			SequenceData.LoadMidi(File.ReadAllBytes(Path.Combine(repo, "stubs/GameServer/data/files/thapster-local-sequence/testbeat.mid")), null, false);

			GameObject camera = new GameObject("camera");
			camera.transform.position = new Vector3(1.5f, 3f, -8f);
			GameObject inputObject = new GameObject("input");
			inputObject.SetActive(false); // the test's fingers stand in for the device's touches
			input = inputObject.AddComponent<InputManager>();

			GameObject stage = new GameObject("stage");
			stage.SetActive(false);
			timer = stage.AddComponent<Gameplay_Timer>();
			timer.audioSource = stage.AddComponent<AudioSource>();
			timer.audioSource.clip = AudioClip.Create("song", 44100 * 8, 1, 44100, false);
			CameraScript cameraScript = stage.AddComponent<CameraScript>();
			cameraScript.cameraObj = camera.AddComponent<Camera>();
			cameraScript.timer = timer;
			cameraScript.fadeCover = new Material((Shader)null);
			tapBar = stage.AddComponent<TapBarScript>();
			tapBar.inputManager = input;
			tapBar.cameraScript = cameraScript;
			tapBar.timer = timer;
			GroundScript ground = stage.AddComponent<GroundScript>();
			ground.tapBarScript = tapBar;
			ground.timer = timer;
			TapEffects effects = stage.AddComponent<TapEffects>();
			effects.tapBarScript = tapBar;
			effects.camera2D = cameraScript.cameraObj;
			effects.explodeTime = 0.2f;
			effects.exVibrateTime = 0.05f;
			hitEval = stage.AddComponent<HitEval>();

			GameObject drum = new GameObject("drum");
			drum.transform.position = new Vector3(0f, -TheGame.Lane_Radius, 0f);
			drum.transform.parent = stage.transform;
			vis = drum.AddComponent<LineGameVis>();
			vis.timer = timer;
			vis.hitEval = hitEval;
			vis.inputManager = input;
			vis.tapBarScript = tapBar;
			vis.groundScript = ground;
			vis.tapEffects = effects;
			vis.cameraScript = cameraScript;
			vis.comboDrawer = new GameObject("combo").AddComponent<ComboDrawerScript>();
			vis.comboDrawer.comboDrawer = vis.comboDrawer.gameObject.AddComponent<NumberDrawer>();
			hitEval.comboDrawer = vis.comboDrawer;
			stage.SetActive(true);
			vis.SetKeyMaterialV1();
			Player.Step();
		}

		void Touch(int lane, TouchPhase phase, float lift = 0f)
		{
			if (phase == TouchPhase.Began)
			{
				finger = (finger + 1) % input.touchInput.fingers.Length;
				input.touchInput.fingers[finger] = new InputManager.Finger { down = true };
			}
			Vector3 pos = tapBar.GetTapPosition(lane);
			input.hitSpots[0] = new InputManager.HitSpot { phase = phase, touchPos = new Vector2(pos.x, pos.y + lift), fingerId = finger };
			input.hitSpotsCount = 1;
		}

		void Lift()
		{
			input.hitSpotsCount = 0;
			input.touchInput.fingers[finger].simulatedPhase = TouchPhase.Ended;
		}

		// Steps frames until the beat the next frame will judge reaches the given beat.
		void StepTo(float beat)
		{
			Player.RunUntil(() => timer.currentBeat + 1f / 60f / SequenceData.period >= beat - 0.01f, 2000);
		}

		[Fact]
		public void NotesComeFromTheSequenceAndTapsInTimeScoreTheMaximum()
		{
			BuildPlayField();
			Assert.Equal(8, SequenceData.keyMetas.Length);
			Assert.Equal(16, hitEval.maxScore.GetMaxCombo(false));
			timer.Play();

			foreach (float[] tap in new[] { new[] { 4f, 0f }, new[] { 5f, 1f }, new[] { 6f, 2f } })
			{
				StepTo(tap[0]);
				Touch((int)tap[1], TouchPhase.Began);
				Player.Step();
				Lift();
			}
			StepTo(7f); // the flick: down, then swept up a quarter inch
			Touch(1, TouchPhase.Began);
			Player.Step();
			Touch(1, TouchPhase.Moved, Screen.dpi / 4f);
			Player.Run(2);
			Lift();
			StepTo(8f); // the chain: held on lane 0, slid to lane 1 for its last key
			Touch(0, TouchPhase.Began);
			Player.Step();
			for (int f = 0; f < 200 && timer.currentBeat < 9.6f; f++)
			{
				Touch(0, TouchPhase.Moved);
				Player.Step();
			}
			for (int f = 0; f < 200 && timer.currentBeat < 10.3f; f++)
			{
				Touch(1, TouchPhase.Moved);
				Player.Step();
			}
			Lift();
			StepTo(11f);
			Touch(2, TouchPhase.Began);
			Player.Step();
			Lift();
			Player.RunUntil(() => vis.LastKeyDisappeared, 600);

			Assert.Equal(16, (int)hitEval.record.perfect);
			Assert.Equal(0, (int)hitEval.record.miss);
			Assert.Equal(16, (int)hitEval.record.maxcombo);
			Assert.Equal(HitEval.MaxBaseScore, (int)hitEval.record.score);
			Assert.True(hitEval.IsAllPerfect);
			Assert.Equal(HitEval.Rank.SSS, hitEval.record.GetRank(false));
		}
	
		[Fact]
		public void AnEarlyTapDoesNotCountAndAMissedKeyBreaksTheCombo()
		{
			BuildPlayField();
			timer.Play();
			StepTo(3.5f); // half a second early: outside every window
			Touch(0, TouchPhase.Began);
			Player.Step();
			Lift();
			Assert.Equal(0, hitEval.record.perfect + hitEval.record.miss);
			StepTo(4f);
			Touch(0, TouchPhase.Began);
			Player.Step();
			Lift();
			Assert.Equal(1, (int)hitEval.record.perfect);
			StepTo(5.5f); // the key of beat 5 goes by untouched
			Player.Run(10);
			Assert.Equal(1, (int)hitEval.record.miss);
			StepTo(6f);
			Touch(2, TouchPhase.Began);
			Player.Step();
			Lift();
			Assert.Equal(1, (int)hitEval.record.maxcombo);
			Player.RunUntil(() => vis.LastKeyDisappeared, 900);
			Assert.Equal(16 - 2, (int)hitEval.record.miss);
			Assert.False(hitEval.IsAllCombo);
			Assert.Equal(HitEval.Rank.F, hitEval.record.GetRank(false));
		}

		[Fact]
		public void PauseFreezesTheSongAndResumeCountsDownThenReplaysTheLastMoment()
		{
			BuildPlayField();
			timer.Play();
			StepTo(2f);
			vis.DoCountDown(false); // as after the pause menu's resume: paused, then three seconds to go
			float paused = timer.currentBeat;
			Player.Run(60);
			Assert.Equal(paused, timer.currentBeat);
			Assert.True(vis.IsCountingDown);
			Player.RunUntil(() => !timer.isPausing, 300);
			Assert.True(timer.currentBeat < paused && timer.IsRollingBackward);
			Player.RunUntil(() => !timer.IsRollingBackward, 120);
			Assert.True(timer.currentBeat >= paused);
			Assert.True(timer.audioSource.isPlaying);
		}
	
		[Fact]
		public void CalibratedAudioDelayIsSavedAndDelaysTheBeat()
		{
			Calibrate.NormalizedAudioDelay = (100f + 300f) / 600f; // the options slider at +100 ms
			Calibrate.AudioDelayTemp = 0f;
			Calibrate.Initialize();
			Assert.Equal(0.1f, Calibrate.AudioDelay, 3);
			BuildPlayField();
			timer.Play();
			Player.Run(200);
			Assert.Equal((timer.time_audio - 0.1f) / SequenceData.period, timer.currentBeat, 3);
			Calibrate.Reset();
		}

		// From the app's start (a fresh process: the launch flag and tables reset) to the home menu.
		readonly List<string> scenes = new List<string>();

		void StartToHome()
		{
			GameServer.Start();
			GameServer.Reset();
			Player.SceneLoaded += scenes.Add;
			NewProcess();
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			Player.LoadScene("AppLaunch");
			Assert.True(Player.RunUntil(() => UnityEngine.Object.FindObjectOfType<AppRegionSyncScreen>() != null && AppRegionMetaTable.Instance.GetAppRegionMeta("GLOBAL") != null, 3000));
			Player.Run(60);
			new GameObject("EN").AddComponent<LocaleStrings>().languageCode = "EN";
			AppRegionSyncScreen sync = UnityEngine.Object.FindObjectOfType<AppRegionSyncScreen>();
			typeof(AppRegionSyncScreen).GetMethod("OnSelectRegion", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sync, new object[] { "GLOBAL" });
			sync.Confirm();
			Assert.True(Reaches("HomeScreen"));
		}

		bool Reaches(string scene)
		{
			return Player.RunUntil(() => scenes.Contains(scene), 6000);
		}

		public override void Dispose()
		{
			Player.SceneLoaded -= scenes.Add;
			base.Dispose();
		}

		[Fact]
		public void HomeMenuPicksModeAndDifficultyThenSongSelectGoesBack()
		{
			StartToHome();
			HomeScreen home = UnityEngine.Object.FindObjectOfType<HomeScreen>();
			home.PlayCall();
			home.Diff_4Key_Hard();
			Assert.True(Reaches("SongSelectScreen"));
			Assert.Equal(Lane.lane4, TheGame.Mode);
			Assert.Equal(Difficulty.hard, TheGame.Difficulty);
			scenes.Clear();
			UnityEngine.Object.FindObjectOfType<SongSelectScreen>().SendMessage("Back"); // the device's back key
			Assert.True(Reaches("HomeScreen"));
			UnityEngine.Object.FindObjectOfType<HomeScreen>().Options();
			Assert.True(Reaches("OptionsScreen"));
		}

		[Fact]
		public void SongSelectFiltersSortsAndSearchesTheSongs()
		{
			StartToHome();
			TheGame.Set4KeyEasy();
			Player.LoadScene("SongSelectScreen");
			Player.Run(5);
			SongSelectScreen screen = UnityEngine.Object.FindObjectOfType<SongSelectScreen>();
			List<string> songs = screen.lister.filteredProductIds;
			Assert.Contains("L9001", songs);
			Assert.Contains("L0001", songs);
			screen.Filter_Others(SongFilter.TopChart, SongSorting.Rank);
			Assert.Equal(new[] { "L0002", "L0001" }, songs);
			screen.lister.FilterAndSort(SongFilter.All, SongSorting.Name, "neon");
			Assert.Equal(new[] { "L0002" }, songs);
		}
	
		// The pre-game dialog of the test song, from song select.
		PreGameDialog_New OpenTestSong()
		{
			StartToHome();
			UnityEngine.Object.FindObjectOfType<HomeScreen>().Diff_4Key_Easy();
			Assert.True(Reaches("SongSelectScreen"));
			PreGameDialog_New dialog = PreGameDialog_New.Show("L9001", false);
			Player.Run(3);
			return dialog;
		}

		[Fact]
		public void OpeningASongSetsItUpAndPlayingLoadsItIntoTheGameplayScreen()
		{
			PreGameDialog_New dialog = OpenTestSong();
			dialog.ClickExpertToggle(); // a song without a video: classic mode, expert is 5 keys
			Assert.Equal(Lane.lane5, TheGame.Mode);
			Assert.Equal(Difficulty.hard, TheGame.Difficulty);
			dialog.PlayCall();
			Assert.True(Reaches("PlayLoadingScreen"));
			Assert.True(Player.RunUntil(() => !string.IsNullOrEmpty(TheGame.PlayRequestId), 3000)); // downloaded, ticket taken
			Assert.True(Reaches("GamePlayScreen"));
			Assert.Equal("L9001", TheGame.LevelId);
			Assert.False(string.IsNullOrEmpty(TheGame.PlayRequestId));
			Assert.Equal(8, SequenceData.keyMetas.Length); // the downloaded sequence
			Assert.Equal(TheGameState.InGame, TheGame.State);
		}

		[Fact]
		public void AFinishedSongSubmitsItsScoreAndEarnsExp()
		{
			PreGameDialog_New dialog = OpenTestSong();
			dialog.PlayCall();
			Assert.True(Player.RunUntil(() => !string.IsNullOrEmpty(TheGame.PlayRequestId), 3000));
			Assert.True(Reaches("GamePlayScreen"));
			GamePlayScreen screen = UnityEngine.Object.FindObjectOfType<GamePlayScreen>();
			screen.hitEval.ForceAllPerfect(); // as a perfect play ends
			screen.hitEval.ForceSetCombo(16);
			ScoreSubmitResponse response = null;
			new GamePlayScreenScoreSubmit().SubmitScore(screen.hitEval, r => response = r, null);
			Assert.True(Player.RunUntil(() => response != null, 600));
			Assert.True(response.ok);
			Assert.True(response.expGain > 0);
			Assert.Equal(response.expTotal, AccountPortal.CurrentAccountExp);
			Assert.Equal(HitEval.MaxBaseScore, AccountScoresTable.Instance.GetBestScore(false, "L9001", TheGame.Mode, TheGame.Difficulty));
			Assert.Equal(1, AccountScoresTable.Instance.GetAllPerfectOrThapsterCount(false, "L9001", TheGame.Mode, TheGame.Difficulty));
			response = null;
			new GamePlayScreenScoreSubmit().SubmitScore(screen.hitEval, r => response = r, null); // the ticket is spent:
			Assert.True(Player.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIMsgBox>() != null, 600)); // refused, Retry or Cancel
			Assert.Null(response);
		}
	
		[Fact]
		public void AnAutoPerfectItemTurnsLateTapsPerfectWhileItsTriggersLast()
		{
			BuildPlayField();
			AutoPerfect item = timer.gameObject.AddComponent<AutoPerfect>();
			item.InitializeMaxTrigger(1);
			item.AutoTriggerEnabled = true;
			AutoTriggerPowerUpGroup items = new AutoTriggerPowerUpGroup(new System.Collections.Generic.List<AutoTriggerPowerUp> { item });
			hitEval.autoTriggers = items;
			timer.Play();
			foreach (float[] tap in new[] { new[] { 4.2f, 0f }, new[] { 5.2f, 1f } }) // 0.1 s late: great
			{
				StepTo(tap[0]);
				Touch((int)tap[1], TouchPhase.Began);
				Player.Step();
				Lift();
			}
			Assert.Equal(1, (int)hitEval.record.perfect);
			Assert.Equal(1, (int)hitEval.record.great);
			Assert.Equal(0, (int)item.TriggerLeft);
		}

		[Fact]
		public void AYoutubeVideoThatCannotLoadStopsTheSongFromStarting()
		{
			BuildPlayField();
			timer.mediaPlayer = new GameObject("video").AddComponent<MediaPlayerCtrl>();
			timer.UseVideoMedia();
			MediaPlayerController video = ((SongMedia_Video)timer.Media).Controller;
			MediaPlayerController.StreamingState state = MediaPlayerController.StreamingState.None;
			video.StreamingStateChanged += (before, now) => state = now;
			video.ChangeStreamingURL("http://127.0.0.1:1/video.mp4", false, "yt-test-001", YoutubeQualityPreset.Get("360p"));
			Player.Run(30);
			Assert.Equal(MediaPlayerController.StreamingState.Error, state);
			Assert.False(timer.Media.IsReady);
		}
	}
}
