using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameServerStandIn;
using Meldania.Ad;
using Meldania.Ad.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// The old ad system's content files: downloaded into the cache, unpacked from 7z and loaded into an AdContent.
	public class UnzipTests : EngineTest
	{
		const string File7z = "files/adfiles/standin_ad.7z";

		readonly List<string> served = new List<string>();

		public UnzipTests()
		{
			if (!GameServer.IsRunning)
				GameServer.Start();
			GameServer.Reset();
			GameServer.Handled += served.Add;
		}

		public override void Dispose()
		{
			GameServer.Handled -= served.Add;
			base.Dispose();
		}

		static AdMetaSnapshot Meta()
		{
			return new AdMetaSnapshot {
				fileType = AdContentFileType.SevenZip,
				fileUrl = "http://www.adfiles.example/" + File7z,
				fileName = "standin_ad.7z",
				fileSize = (int)new FileInfo(Path.Combine(GameServer.DataPath, File7z)).Length,
			};
		}

		// The Engine object sits in a scene in Unity; its AdLoader loads the ad. The unpacking runs on a thread of its
		// own, so the frames are given real time.
		static AdContent Load(AdMetaSnapshot meta)
		{
			AdLoader loader = Object.FindObjectOfType<AdLoader>() ?? new GameObject("MeldaniaAd").AddComponent<Engine>().GetComponent<AdLoader>();
			AdContent loaded = null;
			loader.Load(meta, (m, content) => loaded = content);
			Assert.True(Player.RunUntil(() => { Thread.Sleep(1); return loaded != null; }, 3000));
			return loaded;
		}

		[Fact]
		public void LoadDownloadsUnpacksAndLoadsTheAdContent()
		{
			AdMetaSnapshot meta = Meta();
			AdContent content = Load(meta);
			Assert.Equal(new[] { "banner.jpg", "config.txt", "jingle.mp3", "unzipsuccess" }, Directory.GetFiles(meta.ExtractFolder).Select(Path.GetFileName).OrderBy(n => n));
			Texture2D banner = Assert.Single(content.textures);
			Assert.Equal(4, banner.width);
			Assert.Equal(3, banner.height);
			Assert.True(content.audio.samples > 0);
			Assert.Equal("Stand-in ad", content.config["title"]);
			Assert.Equal("orange", content.config["buttonColor"]);
		}

		// A later start finds the file in the cache and the mark of its unpacking: neither fetched nor unpacked again.
		[Fact]
		public void ASecondLoadUsesTheUnpackedFiles()
		{
			AdMetaSnapshot meta = Meta();
			Load(meta);
			File.WriteAllText(Path.Combine(meta.ExtractFolder, "config.txt"), "title=kept\n");
			AdContent content = Load(meta);
			Assert.Equal("kept", content.config["title"]);
			Assert.Single(served, File7z);
		}
	}
}
