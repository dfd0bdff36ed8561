// The stand-ins' local settings (signed-in users, push id): the JSON file named by PLUGINS_SETTINGS, over built-in defaults.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace PluginsStandIn
{
	internal static class PluginSettings
	{
		const string Defaults = @"{
			""facebook"": { ""id"": ""100000000000001"", ""name"": ""Local Player"", ""token"": ""local-facebook-token"" },
			""oneSignal"": { ""playerId"": ""00000000-0000-4000-8000-000000000001"", ""pushToken"": ""local-push-token"" }
		}";

		// The named section, read anew on each call so a test may change the file or variable.
		public static JObject Section(string name)
		{
			var section = (JObject)JObject.Parse(Defaults)[name];
			var path = Environment.GetEnvironmentVariable("PLUGINS_SETTINGS");
			if (!string.IsNullOrEmpty(path) && File.Exists(path) && JObject.Parse(File.ReadAllText(path))[name] is JObject own)
			{
				section.Merge(own);
			}
			return section;
		}
	}
}
