// Stand-in for the patch server: whether patching is on (GameVar PatchEnabled) and the files of a patch space (table PatchFiles:
// SpaceName, FileName, Key, ContentType, LastModified, PatchVersion; the file itself is data/files/<Key>, which spaces
// may share), answered in the plain JSON of the client's PatchJSON: the file list (PatchFileList) wrapped in HashData
// with its signature.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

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
					string file = Path.Combine(GameServer.DataPath, "files", i.S("Key"));
					byte[] bytes = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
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
	}
}
