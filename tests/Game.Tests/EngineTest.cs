using System;
using System.IO;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Each test starts on a clean engine with its own saved-data folder, and the game's statics as a new process
	// has them (not launched, no tables loaded, locale texts read anew from the GlobalManager).
	public abstract class EngineTest : IDisposable
	{
		static readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

		static EngineTest()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		}

		protected EngineTest()
		{
			Player.Reset();
			if (Directory.Exists(dataPath))
				Directory.Delete(dataPath, true);
			Directory.CreateDirectory(dataPath);
			NewProcess();
			LocaleSetting.SetLocaleStrings(null);
		}

		// The region choice as AppRegionSyncScreen makes it (the default region, in the GlobalManager's English texts),
		// then the account sync.
		protected static void ChooseDefaultRegion()
		{
			bool resolved = false;
			ServerResolve.Start(() => resolved = true, e => { });
			Assert.True(Player.RunUntil(() => resolved, 600));
			AppRegionMetaTable.Instance.Scan();
			Assert.True(Player.RunUntil(() => !AppRegionMetaTable.Instance.IsTransacitoning, 600));
			AppRegionMeta.SelectedAppRegionId = "GLOBAL";
			Sync();
		}

		// Runs the game's own sync (account and tables) to its end.
		protected static void Sync()
		{
			bool done = false;
			GlobalManager.instance.gameObject.AddComponent<GlobalSync>().Sync(() => done = true);
			Assert.True(Player.RunUntil(() => done && !DatabaseHubWorker.HasTransaction, 3000));
		}

		protected static void Settle()
		{
			Assert.True(Player.RunUntil(() => !DatabaseHubWorker.HasTransaction, 3000));
			Player.Run(2);
		}

		// The server's wallet of the account, then synced to the client.
		protected static void Grant(string type, long amount)
		{
			lock (GameServer.Gate)
				Wallet.Add(AccountPortal.CurrentAccountID, type, amount);
			Sync();
		}

		// What a new run of the app on the same saved data starts from: nothing launched, no table in memory, no locale
		// set up or in use, no active region, the composer not yet started, the play's speed as TheGame starts it, the
		// incentives made anew, no back-key handler.
		protected static void NewProcess()
		{
			typeof(AppLaunch).GetField("isLaunched", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(Locale).GetProperty("Strings").SetValue(null, null);
			typeof(LocaleSetting).GetProperty("SupportedLanguages").SetValue(null, null);
			typeof(AppRegionMeta).GetField("_active", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(MidiComposer).GetField("firstInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			TheGame.Speed_Multiplier = 1f;
			typeof(IncentActivity).GetProperty("Instance").SetValue(null, new IncentActivity());
			typeof(IncentActivity).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(IncentActivity.Instance, null);
			((System.Collections.IList)typeof(HardwareBack).GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			TableBase.UnloadAll();
		}

		public virtual void Dispose()
		{
			Player.Reset();
		}
	}
}
