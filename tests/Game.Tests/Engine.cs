using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Each test starts on a clean engine with its own saved-data folder.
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
		}

		public virtual void Dispose()
		{
			Player.Reset();
		}
	}
}
