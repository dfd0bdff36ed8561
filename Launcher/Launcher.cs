// The host's part, as Unity's player does it: starts the stand-in game server, loads the first scene and runs frames.
// Usage: Launcher [Scene] [--until Scene] [--frames N]
//   Scene     the first scene (default AppLaunch)
//   --until   stop with success once this scene is loaded (exit 2 if the frames run out first)
//   --frames  the most frames to run (default 36000, ten minutes of game time at 60 frames a second)
// Scene changes and log lines go to the console; exit 1 if any exception reached the engine ("Exception: ...").
// The run ends as Unity's player quits: OnApplicationQuit is sent (Application.Quit) unless the game quit itself.
using System;
using System.Reflection;
using GameServerStandIn;
using UnityEngine.StandIn;

static class Launcher
{
	static int Main(string[] args)
	{
		string scene = "AppLaunch", until = null;
		int frames = 36000;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--until" && i + 1 < args.Length)
				until = args[++i];
			else if (args[i] == "--frames" && i + 1 < args.Length)
				frames = int.Parse(args[++i]);
			else if (!args[i].StartsWith("--"))
				scene = args[i];
			else
			{
				Console.Error.WriteLine("usage: Launcher [Scene] [--until Scene] [--frames N]");
				return 64;
			}
		}

		// the scene classes are found among the loaded assemblies
		Assembly.Load("Assembly-CSharp");
		int exceptions = 0;
		bool reached = false;
		Player.LogWritten += line => { if (line.StartsWith("Exception: ")) exceptions++; };
		Player.SceneLoaded += name => { if (name == until) reached = true; };

		try
		{
			GameServer.Start();
			Player.LoadScene(scene);
			Player.RunUntil(() => reached || exceptions > 0, frames);
			if (exceptions == 0 && !Player.QuitRequested)
				UnityEngine.Application.Quit();
		}
		catch (Exception e)
		{
			Console.WriteLine("Exception: " + e);
			exceptions++;
		}
		finally
		{
			GameServer.Stop();
		}

		if (exceptions > 0)
		{
			Console.WriteLine("Launcher: " + exceptions + " exception(s)");
			return 1;
		}
		if (until != null && !reached)
		{
			Console.WriteLine("Launcher: " + until + " not reached in " + frames + " frames");
			return 2;
		}
		return 0;
	}
}
