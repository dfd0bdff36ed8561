// Stand-in for YouTube's watch page as the game's video extractor reads it: the streams of the video id v (table
// YoutubeStreams: YoutubeId, FormatCode, Resolution, AudioBitrate, Extension, File), each at the address of its file
// under data/files; none for an unknown id. Seeds: data/Youtube.json.
using System.Linq;
using Newtonsoft.Json;

namespace GameServerStandIn
{
	static class YoutubeScripts
	{
		[Script("watch", Unsigned = true)]
		static void Watch(Request q, Reply r)
		{
			r.Raw(JsonConvert.SerializeObject(Tables.Open("YoutubeStreams", "YoutubeId", "FormatCode").Where(s => s.S("YoutubeId") == q["v"]).Select(s => new
			{
				resolution = s.N("Resolution"), audioBitrate = s.N("AudioBitrate"), extension = s.S("Extension"), url = GameServer.BaseUrl + "/files/" + s.S("File")
			})));
		}
	}
}
