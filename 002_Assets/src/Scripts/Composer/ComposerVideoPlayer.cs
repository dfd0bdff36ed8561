using UnityEngine;

// The composer's playback of the song: a position in seconds that runs while playing.
public class ComposerVideoPlayer : MonoBehaviour
{
	public static ComposerVideoPlayer instance;

	float time;

	public bool IsPausing { get; private set; } = true;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (!IsPausing)
			time += Time.deltaTime;
	}

	public float GetTime()
	{
		return time;
	}

	public void SetTime(float seconds)
	{
		time = Mathf.Max(0f, seconds);
	}

	public void TogglePlayPause()
	{
		IsPausing = !IsPausing;
	}
}
