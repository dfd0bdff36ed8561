using System;
using System.IO;
using System.Reflection;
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

		// What a new run of the app on the same saved data starts from: nothing launched, no table in memory.
		protected static void NewProcess()
		{
			typeof(AppLaunch).GetField("isLaunched", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			TableBase.UnloadAll();
		}

		public virtual void Dispose()
		{
			Player.Reset();
		}
	}
}
