using UnityEngine;

// The song's media as the gameplay timer drives it: an audio clip here, a streamed video in SongMedia_Video.
public class SongMedia {
	readonly AudioSource source;

	public SongMedia(AudioSource source) {
		this.source = source;
	}

	public virtual bool IsReady {
		get { return source.clip != null; }
	}

	public virtual bool IsPlaying {
		get { return source.isPlaying; }
	}

	// Seconds played.
	public virtual float Time {
		get { return source.time; }
	}

	// Seconds in all; 0 when unknown.
	public virtual float Length {
		get { return source.clip != null ? source.clip.length : 0f; }
	}

	public virtual void OverrideTime(float time) {
		source.time = time;
	}

	public virtual void Play() {
		source.Play();
	}

	public virtual void Pause() {
		source.Pause();
	}

	public virtual void Resume() {
		source.UnPause();
	}
}
