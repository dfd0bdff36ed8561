// Stand-in for YoutubeExtractor: no video can be reached, so the resolver finds no download and a download saves nothing.
using System;
using System.Collections.Generic;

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
			return new VideoInfo[0];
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
