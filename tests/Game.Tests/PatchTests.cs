using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameServerStandIn;
using Meldania.Engine.Cache;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// PatchScreen at the start: the region's skin and locale patch spaces are checked, downloaded into the cache and loaded;
	// a song's files are downloaded into the cache once.
	public class PatchTests : EngineTest
	{
		readonly List<string> scenes = new List<string>();
		readonly List<string> calls = new List<string>();
		static readonly string bundle = "Patch/skin-global/textures/bundle";

		public PatchTests()
		{
			GameServer.Start();
			GameServer.Reset();
			Player.SceneLoaded += scenes.Add;
			GameServer.Handled += Record;
		}

		public override void Dispose()
		{
			Player.SceneLoaded -= scenes.Add;
			GameServer.Handled -= Record;
			PatchServerConfig.Instance.patchServerEndpoint = null;
			GameServer.Reset();
			base.Dispose();
		}

		void Record(string call)
		{
			lock (calls)
				calls.Add(call);
		}

		// A player who has played before (no tutorial) picks the region at the first start of the app (a fresh
		// process in Unity: the launch flag and the loaded tables are reset here).
		void FirstStart(string region)
		{
			NewProcess();
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			Player.LoadScene("AppLaunch");
			Assert.True(Player.RunUntil(() => Object.FindObjectOfType<AppRegionSyncScreen>() != null && AppRegionMetaTable.Instance.GetAppRegionMeta(region) != null, 3000));
			Player.Run(60);
			typeof(AppRegionSyncScreen).GetMethod("OnSelectRegion", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Object.FindObjectOfType<AppRegionSyncScreen>(), new object[] { region });
			Object.FindObjectOfType<AppRegionSyncScreen>().Confirm();
		}

		bool Reaches(string scene)
		{
			return Player.RunUntil(() => scenes.Contains(scene), 6000);
		}

		bool Called(string call)
		{
			lock (calls)
				return calls.Contains(call);
		}

		bool Downloaded()
		{
			return Called("files/" + bundle);
		}

		void Forget()
		{
			lock (calls)
				calls.Clear();
			scenes.Clear();
		}

		// PatchScreen's error box (its title ends in the error code): press one of its buttons.
		void Press(string errorCode, string button)
		{
			Assert.True(Player.RunUntil(() => Object.FindObjectOfType<UIMsgBox>() != null, 3000));
			Assert.EndsWith(errorCode, Object.FindObjectOfType<UIMsgBox>().title.text);
			Assert.DoesNotContain("HomeScreen", scenes);
			foreach (MsgBoxItem item in Object.FindObjectsOfType<MsgBoxItem>())
				if (item.label.text == button)
					item.GetComponentInChildren<UIButtonMessage>().SendMessage("OnClick");
		}

		[Fact]
		public void StartDownloadsTheSkinAndLocalePatchesAndGoesHome()
		{
			FirstStart("GLOBAL");
			Assert.True(Reaches("HomeScreen"));
			Assert.Contains("PatchScreen", scenes);
			Assert.True(Downloaded());
			Assert.True(MeldaniaCache.Exists(bundle));
			Assert.True(GlobalManager.instance.assetBundle.ContainsKey("textures"));
			Assert.Contains("TH", LocaleSetting.SupportedLanguages); // the locale patch brings Thai
		}

		// The patched skin's art replaces the texture of the same name where a replacer sits: PatchScreen's background
		// and logo once the patch is synced.
		[Fact]
		public void PatchedArtReplacesTexturesOfTheSameName()
		{
			FirstStart("GLOBAL");
			Assert.True(Player.RunUntil(() => Object.FindObjectOfType<PatchScreen>() != null, 3000));
			PatchScreen patch = Object.FindObjectOfType<PatchScreen>();
			Assert.False(patch.bgImageReplacer.enabled || patch.logoImageReplacer.enabled);
			Assert.True(Player.RunUntil(() => patch.logoImageReplacer.enabled, 3000));
			Player.Run(1);
			AssetBundle skin = GlobalManager.instance.assetBundle["textures"];
			Assert.Same(skin.LoadAsset("background"), patch.bgImageReplacer.GetComponent<RawImage>().texture);
			Assert.Same(skin.LoadAsset("logo"), patch.logoImageReplacer.GetComponent<RawImage>().texture);
		}

		LevelDownloadTransaction DownloadSongAudio()
		{
			LevelDownloadTransaction done = null;
			LevelDownloader.Download("L9001", t => done = t, GameModeKeys.GetAudioFileKey("full"));
			Assert.True(Player.RunUntil(() => done != null, 600));
			Assert.True(done.IsSuccess);
			done.FinalizeDownload();
			Assert.NotNull(done.GetDownloadedAudio("full"));
			return done;
		}

		[Fact]
		public void SongFileIsDownloadedOnceThenLoadedFromTheCache()
		{
			FirstStart("GLOBAL");
			Assert.True(Reaches("HomeScreen"));
			Forget();
			Assert.True(DownloadSongAudio().HasFileToDownload);
			Assert.True(Called("common/s3dlurl"));
			Forget();
			Assert.False(DownloadSongAudio().HasFileToDownload);
			Assert.False(Called("common/s3dlurl"));
		}

		[Fact]
		public void CachedPatchIsKeptUntilTheServerHasANewVersion()
		{
			FirstStart("GLOBAL");
			Assert.True(Reaches("HomeScreen"));
			Forget();
			AppLaunch.Restart();
			Assert.True(Reaches("HomeScreen"));
			Assert.True(Called("patch/list"));
			Assert.False(Downloaded());

			lock (GameServer.Gate)
				foreach (Item file in Tables.Get("PatchFiles").Items)
					file.Set("PatchVersion", 2L);
			Forget();
			AppLaunch.Restart();
			Assert.True(Reaches("HomeScreen"));
			Assert.True(Downloaded());
		}

		[Fact]
		public void CorruptCachedFileOffersRetryThatDownloadsItAgain()
		{
			FirstStart("GLOBAL");
			Assert.True(Reaches("HomeScreen"));
			File.WriteAllText(MeldaniaCache.GetFullCachePath(bundle), "broken");
			Forget();
			AppLaunch.Restart();
			Press(" 953", "Retry");
			Assert.True(Reaches("HomeScreen"));
			Assert.True(Downloaded());
			Assert.Equal(File.ReadAllBytes(Path.Combine(GameServer.DataPath, "files", bundle)), File.ReadAllBytes(MeldaniaCache.GetFullCachePath(bundle)));
		}

		[Fact]
		public void UnreachablePatchServerOffersRetry()
		{
			PatchServerConfig.Instance.patchServerEndpoint = "http://127.0.0.1:1";
			FirstStart("GLOBAL");
			Assert.True(Player.RunUntil(() => Object.FindObjectOfType<UIMsgBox>() != null, 3000));
			PatchServerConfig.Instance.patchServerEndpoint = null;
			Press(" 951", "Retry");
			Assert.True(Reaches("HomeScreen"));
		}

		// The Thai region's own spaces (sharing the global files) patch it, its texts Thai where the patch has them, else
		// English, and its Options offer Thai.
		[Fact]
		public void TheThaiRegionIsPatchedAndItsOptionsOfferThai()
		{
			FirstStart("TH");
			Assert.True(Reaches("HomeScreen"));
			Assert.True(MeldaniaCache.Exists("Patch/skin-th/textures/bundle"));
			Assert.Equal(("TH", "ตกลง", "Quit?"), (LocaleSetting.ActiveLanguage, Locale.Strings.ok, Locale.Strings.confirmQuit));
			Object.FindObjectOfType<HomeScreen>().Options();
			Assert.True(Reaches("OptionsScreen"));
			Player.Run(2);
			Assert.Contains("TH", Object.FindObjectOfType<OptionsScreen>().language_dropdown.options.ConvertAll(o => o.text));
		}

		[Fact]
		public void PatchingOffGoesThroughGlobalSyncScreen()
		{
			lock (GameServer.Gate)
				Tables.Get("GameVars").Get("PatchEnabled").Set("Value", "No");
			FirstStart("GLOBAL");
			Assert.True(Reaches("HomeScreen"));
			Assert.Contains("GlobalSyncScreen", scenes);
			Assert.False(Called("patch/list"));
		}
	}
}
