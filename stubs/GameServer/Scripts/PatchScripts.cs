// Stand-in for the patch server: whether patching is on (GameVar PatchEnabled) and the files of a patch space (table PatchFiles:
// SpaceName, FileName, Key, ContentType, LastModified, PatchVersion; the file itself is data/files/<Key>, which spaces
// may share), answered in the plain JSON of the client's PatchJSON: the file list (PatchFileList) wrapped in HashData
// with its signature. A locale space's bundle carries the game's own locale texts (its GlobalManager prefab data) with
// what the patch file changes laid over them, so the texts are written once; a language the game has no texts of is laid
// over its English texts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	static class PatchScripts
	{
		[Script("patch/status", Unsigned = true)]
		static void Status(Request q, Reply r)
		{
			r.Raw(JsonConvert.SerializeObject(new { status = CoreScripts.GameVar("PatchEnabled") == "Yes" }));
		}

		[Script("patch/list", Unsigned = true)]
		static void List(Request q, Reply r)
		{
			List<Item> rows = Tables.Open("PatchFiles", "SpaceName", "FileName").Where(i => i.S("SpaceName") == q["space"]).ToList();
			if (rows.Count == 0)
			{
				r.Raw(JsonConvert.SerializeObject(new { ok = false, error = true, errorcode = 404, message = "no patch space " + q["space"] }));
				return;
			}
			long version = rows.Max(i => i.N("PatchVersion"));
			string fileList = JsonConvert.SerializeObject(new
			{
				ok = true,
				latestPatchVersion = version,
				data = rows.Select(i =>
				{
					byte[] bytes = Read(i.S("Key"));
					return new
					{
						FileName = i.S("FileName"), Key = i.S("Key"), ContentLength = bytes.Length, ContentType = i.S("ContentType"),
						ETag = BitConverter.ToString(MD5.HashData(bytes)).Replace("-", "").ToLowerInvariant(),
						LastModified = i.S("LastModified"), Uri = GameServer.BaseUrl + "/files/" + i.S("Key")
					};
				})
			});
			r.Raw(JsonConvert.SerializeObject(new { ok = true, error = false, errorcode = 0, message = "", latestPatchVersion = version, rawData = fileList, data = EncodeHelper.SimpleHash(fileList) }));
		}

		// The stored file data/files/<key> (empty if none); a locale space's bundle made as said above.
		public static byte[] Read(string key)
		{
			string file = Path.Combine(GameServer.DataPath, "files", key);
			byte[] bytes = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
			bool locale = Tables.Open("PatchFiles", "SpaceName", "FileName").Where(i => i.S("Key") == key)
				.Any(i => Tables.Get("AppRegionMeta").Where(m => m.S("LocalePatchSpaceName") == i.S("SpaceName")).Any());
			if (!locale || Path.GetFileName(key) != "bundle")
				return bytes;
			int start = Array.IndexOf(bytes, (byte)'{');
			JObject assets = JObject.Parse(Encoding.UTF8.GetString(bytes, start, bytes.Length - start));
			JObject game = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Prefabs", "GlobalManager.json")));
			JToken[] prefabs = game["supportedLocalString_prefabs"].ToArray();
			foreach (string code in prefabs.Select(p => (string)p["LocaleStrings"]["languageCode"]).Union(assets.Properties().Select(a => Path.GetFileNameWithoutExtension(a.Name))).ToList())
			{
				string asset = "Assets/Patch/Locales/" + code + ".prefab";
				JObject prefab = (JObject)(prefabs.FirstOrDefault(p => (string)p["LocaleStrings"]["languageCode"] == code) ?? prefabs.First(p => (string)p["LocaleStrings"]["languageCode"] == "EN")).DeepClone();
				prefab.Merge(assets[asset]);
				assets[asset] = prefab;
			}
			return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes, 0, start) + assets);
		}
	}
}
