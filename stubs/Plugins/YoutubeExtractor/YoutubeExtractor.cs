// Stand-in for YoutubeExtractor: a watch URL resolves to the streams that the stand-in YouTube lists for its video id
// (the /watch route of this machine's stand-in server, at the port of the game's ThapsterConfig.json); an unknown id
// lists none. The audio downloader saves nothing: it finishes at once without a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace YoutubeExtractor
{
	public class VideoInfo
	{
		public string DownloadUrl { get; internal set; }
		public int Resolution { get; internal set; }
		public int AudioBitrate { get; internal set; }
		public string VideoExtension { get; internal set; }
		public bool RequiresDecryption { get; internal set; }
	}

	public static class DownloadUrlResolver
	{
		public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl, bool decryptSignature = true)
		{
			JObject config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ThapsterConfig.json")));
			string watch = "http://127.0.0.1:" + new Uri((string)config["server1"]).Port + "/watch" + new Uri(videoUrl).Query;
			using (HttpClient client = new HttpClient())
			{
				JArray streams = JArray.Parse(client.GetStringAsync(watch).Result);
				return streams.Select(s => new VideoInfo
				{
					DownloadUrl = (string)s["url"], Resolution = (int)s["resolution"], AudioBitrate = (int)s["audioBitrate"], VideoExtension = (string)s["extension"]
				}).ToList();
			}
		}

		public static void DecryptDownloadUrl(VideoInfo videoInfo)
		{
			videoInfo.RequiresDecryption = false;
		}
	}

	public class AudioDownloader
	{
		public event EventHandler DownloadFinished;

		public AudioDownloader(VideoInfo video, string savePath, string audioExtension)
		{
		}

		// Nothing can be fetched: finishes at once without a file.
		public void Execute()
		{
			if (DownloadFinished != null)
			{
				DownloadFinished(this, EventArgs.Empty);
			}
		}
	}
}
