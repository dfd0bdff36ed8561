using UnityEngine;
using System;
using System.IO;

// The build's settings: which server set the client talks to, read from ThapsterConfig.json beside the game.
[Serializable]
public class ThapsterConfig
{
	public const string FileName = "ThapsterConfig.json";

	static ThapsterConfig instance;

	public string serverId;
	public string server1;
	public string server2;
	public string server1fallback;
	public string server2fallback;
	public bool isZendaToSandbox;
	public string forceRegion;
	public string bundleId;
	public bool isLegacyDatabaseData;

	public static ThapsterConfig Instance
	{
		get
		{
			if (instance == null)
				instance = JsonUtility.FromJson<ThapsterConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, FileName)));
			return instance;
		}
	}
}
