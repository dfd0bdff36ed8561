using UnityEngine;

// The downloaded files of a level that the gameplay screen plays.
public interface ILevelAssets {
	string ProductId { get; }
	string SkinProductId { get; }
	Texture2D GetDownloadedGraphic(string type);
	AudioClip GetDownloadedAudio(string type);
	byte[] GetDownloadedSequence(Lane mode, Difficulty difficulty);
	string GetCachedYoutubeVideoId();
	string GetCachedYoutubeVideoAbsoluteUri();
	YoutubeQualityPreset GetCachedYoutubeVideoQuality();
	void Dispose();
}
