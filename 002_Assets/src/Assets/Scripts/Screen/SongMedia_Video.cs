/*
 * Sends play, pause and resume to a MediaPlayerController on the player's object, adding one if
 * there is none, and reads the time from it. The length comes from the player's duration in
 * milliseconds. The media counts as ready only while the controller is streaming, and as playing
 * only while it is also in the Playing state.
 */
using UnityEngine;

// A YouTube video as the song's media, streamed by the MediaPlayerController of its player.
public class SongMedia_Video : SongMedia {
	readonly MediaPlayerCtrl player;

	public MediaPlayerController Controller { get; private set; }

	/// <summary>
	/// No AudioSource is passed, so every virtual member of the base that reads one is overridden
	/// here.
	/// </summary>
	public SongMedia_Video(MediaPlayerCtrl player) : base(null) {
		this.player = player;
		Controller = player.GetComponent<MediaPlayerController>();
		if (Controller == null) {
			Controller = player.gameObject.AddComponent<MediaPlayerController>();
		}
		Controller.SetMediaPlayer(player);
	}

	public override bool IsReady {
		get { return Controller.StateStreaming == MediaPlayerController.StreamingState.Streaming; }
	}

	public override bool IsPlaying {
		get { return IsReady && Controller.StatePlayback == MediaPlayerController.PlaybackState.Playing; }
	}

	public override float Time {
		get { return Controller.StreamingTime; }
	}

	public override float Length {
		get { return player.GetDuration() / 1000f; }
	}

	public override void OverrideTime(float time) {
		Controller.StreamingTime = time;
		// The controller's time is set at once in seconds, and the player seeks in whole
		// milliseconds, so 12.5 s becomes 12500.
		player.SeekTo((int)(time * 1000f));
	}

	public override void Play() {
		Controller.Play();
	}

	public override void Pause() {
		Controller.Pause();
	}

	public override void Resume() {
		Controller.Resume();
	}
}
