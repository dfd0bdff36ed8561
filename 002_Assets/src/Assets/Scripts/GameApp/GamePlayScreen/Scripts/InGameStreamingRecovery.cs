/*
 * Shows a recovery overlay driven by a media player's streaming state. The overlay is hidden while
 * streaming. In the Error, ReadyToResume and Loading states it shows exactly one of the retry,
 * resume or loading panels. SetMediaPlayerController binds one controller, applies its current
 * state and then follows its state-change events. The Retry and Resume buttons forward to that
 * controller, and Quit loads the song-select scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InGameStreamingRecovery : MonoBehaviour
{
	private MediaPlayerController controller;
	public GameObject retryRoot;
	public GameObject resumeRoot;
	public GameObject loadingRoot;

	void Awake()
	{
		retryRoot.SetActive(false);
		resumeRoot.SetActive(false);
		loadingRoot.SetActive(false);
		// The overlay starts inactive; UpdateState turns it on when a non-streaming state arrives.
		this.gameObject.SetActive(false);
	}

	public void SetMediaPlayerController(MediaPlayerController controller)
	{
		// Only the first controller is accepted, so there is exactly one subscription, and
		// OnDestroy removes it from the same object.
		if (this.controller != null)
			return;

		this.controller = controller;

		// The current state is applied first so the overlay is correct even if no change event
		// ever fires.
		this.UpdateState(controller.StateStreaming);

		this.controller.StreamingStateChanged += Controller_StreamingStateChanged;
	}

	void Controller_StreamingStateChanged (MediaPlayerController.StreamingState old, MediaPlayerController.StreamingState current)
	{
		this.UpdateState(current);
	}

	/// <summary>
	/// A state other than the four checked here leaves the overlay unchanged.
	/// </summary>
	void UpdateState(MediaPlayerController.StreamingState streamingState)
	{
		if (streamingState == MediaPlayerController.StreamingState.Streaming)
		{
			this.gameObject.SetActive(false);
		}
		else if (streamingState == MediaPlayerController.StreamingState.Error)
		{
			this.gameObject.SetActive(true);

			this.retryRoot.SetActive(true);
			this.resumeRoot.SetActive(false);
			this.loadingRoot.SetActive(false);
		}
		else if (streamingState == MediaPlayerController.StreamingState.ReadyToResume)
		{
			this.gameObject.SetActive(true);

			this.retryRoot.SetActive(false);
			this.resumeRoot.SetActive(true);
			this.loadingRoot.SetActive(false);
		}
		else if (streamingState == MediaPlayerController.StreamingState.Loading)
		{
			this.gameObject.SetActive(true);

			this.retryRoot.SetActive(false);
			this.resumeRoot.SetActive(false);
			this.loadingRoot.SetActive(true);
		}
	}

	public void Retry()
	{
		// Retry and Resume do nothing until a controller has been bound.
		if (this.controller != null)
		{
			this.controller.TryRecoverFromHalt();
		}
	}

	public void Resume()
	{
		if (this.controller != null)
		{
			this.controller.ResumeFromHalt();
		}
	}

	public void Quit()
	{
		SceneManager.LoadScene(typeof(SongSelectScreen).Name);
	}

	void OnDestroy()
	{
		if (this.controller != null)
		{
			this.controller.StreamingStateChanged -= Controller_StreamingStateChanged;
		}
	}
}
