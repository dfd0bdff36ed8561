using UnityEngine;

// The song's clock: a lead-in of three beats, the media's own time while it plays, and a few seconds after it.
// Beats count from the sequence's start: audio time plus the level's timing correction, less the player's audio delay.
public class Gameplay_Timer : MonoBehaviour {
	const float leadInBeats = 3f;
	const float delayEnd = 3f;

	public AudioSource audioSource;
	public MediaPlayerCtrl mediaPlayer;

	[System.NonSerialized]
	public bool isPausing;

	SongMedia media;
	bool playing;
	float lapse;
	float beatBeforePlay = -leadInBeats;
	float rollingUntil = -1f;

	public SongMedia Media {
		get {
			if (media == null) {
				media = new SongMedia(audioSource);
			}
			return media;
		}
	}

	public bool IsVideoMedia {
		get { return Media is SongMedia_Video; }
	}

	public void UseVideoMedia() {
		media = new SongMedia_Video(mediaPlayer);
	}

	public float delay_start {
		get { return leadInBeats * SequenceData.period; }
	}

	public float time_lapse {
		get { return lapse; }
		set { lapse = value; }
	}

	public float time_total {
		get { return delay_start + Media.Length + delayEnd; }
	}

	public float time_audio {
		get { return lapse - delay_start; }
	}

	public bool period_delaystart {
		get { return lapse < delay_start; }
	}

	public bool period_inaudio {
		get { return !period_delaystart && !period_delayend; }
	}

	public bool period_delayend {
		get { return Media.Length > 0f && time_audio >= Media.Length; }
	}

	public float audioTimePercent {
		get { return Media.Length > 0f ? Mathf.Clamp01(time_audio / Media.Length) : 0f; }
	}

	// Replaying the moments before a pause after resuming.
	public bool IsRollingBackward {
		get { return lapse < rollingUntil; }
	}

	public float currentBeat {
		get {
			if (!playing) {
				return beatBeforePlay;
			}
			return (time_audio - Calibrate.AudioDelay + TheGame.TimingCorrection) / SequenceData.period;
		}
		set { beatBeforePlay = value; }
	}

	public void Play() {
		playing = true;
		isPausing = false;
		lapse = 0f;
	}

	public void SetAudioTime(float time) {
		lapse = delay_start + time;
		if (time >= 0f) {
			Media.OverrideTime(time);
		}
	}

	public void Pause() {
		Pause(0f);
	}

	// Pauses a playing song and takes it back rewind seconds; false when no song plays.
	public bool Pause(float rewind) {
		if (!playing) {
			return false;
		}
		if (!isPausing) {
			isPausing = true;
			Media.Pause();
		}
		if (rewind > 0f) {
			SetAudioTime(Mathf.Max(time_audio - rewind, -delay_start));
		}
		return true;
	}

	// Plays on from rollback seconds before the pause; no taps count until the song is back where it stopped.
	public void Resume(float rollback) {
		if (!isPausing) {
			return;
		}
		rollingUntil = lapse;
		SetAudioTime(Mathf.Max(time_audio - rollback, -delay_start));
		isPausing = false;
		if (!period_delaystart) {
			Media.Resume();
		}
	}

	void Update() {
		if (!playing || isPausing) {
			return;
		}
		bool beforeAudio = period_delaystart;
		lapse += Time.deltaTime;
		if (beforeAudio && !period_delaystart) {
			Media.OverrideTime(time_audio);
			Media.Play();
		} else if (period_inaudio && Media.IsPlaying) {
			lapse = delay_start + Media.Time;
		}
	}
}
