// Stand-in for Unity's AudioSource: no sound; it keeps its clip, volume and play state, and its time runs with the game clock while it plays.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip clipValue;
		bool playing, paused;
		float startTime, startedAt;

		public AudioClip clip { get => clipValue; set { Stop(); clipValue = value; } }
		public float volume { get; set; } = 1f;
		public bool mute { get; set; }
		public float spatialBlend { get; set; }

		// Playback ends at the clip's end; a clip of unknown (zero) length plays until stopped.
		float Elapsed => startTime + (Time.unscaledTime - startedAt);
		bool Ended => clipValue != null && clipValue.length > 0f && Elapsed >= clipValue.length;
		public bool isPlaying => playing && !paused && !Ended;
		public float time
		{
			get => !playing || paused ? startTime : (Ended ? 0f : Elapsed);
			set { startTime = value; startedAt = Time.unscaledTime; }
		}

		public void Play()
		{
			if (clipValue == null) return;
			if (isPlaying || (playing && Ended)) startTime = 0f;
			playing = true; paused = false; startedAt = Time.unscaledTime;
		}
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { playing = paused = false; startTime = 0f; }
		public void Pause()
		{
			if (!isPlaying) return;
			startTime = time; paused = true;
		}
		public void UnPause()
		{
			if (!paused) return;
			paused = false; startedAt = Time.unscaledTime;
		}
	}
}
