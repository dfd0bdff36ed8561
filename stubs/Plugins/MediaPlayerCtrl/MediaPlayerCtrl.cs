// Stand-in for EasyMovieTexture's MediaPlayerCtrl: no video ever loads, so Load leaves the player in the ERROR state.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE
	{
		NOT_READY,
		READY,
		END,
		PLAYING,
		PAUSED,
		STOPPED,
		ERROR
	}

	public delegate void VideoFirstFrameReady();

	public GameObject[] m_TargetMaterial;
	public VideoFirstFrameReady OnVideoFirstFrameReady;

	MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	float volume = 1f;

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return state;
	}

	public void Load(string strFileName)
	{
		state = MEDIAPLAYER_STATE.ERROR;
		Debug.Log("MediaPlayerCtrl: cannot load video " + strFileName);
	}

	public void UnLoad()
	{
		state = MEDIAPLAYER_STATE.NOT_READY;
	}

	// Without a loaded video, play, pause, stop and seek change nothing.
	public void Play()
	{
	}

	public void Pause()
	{
	}

	public void Stop()
	{
	}

	public void SeekTo(int iSeek)
	{
	}

	public int GetSeekPosition()
	{
		return 0;
	}

	public int GetDuration()
	{
		return 0;
	}

	public void SetVolume(float fVolume)
	{
		volume = fVolume;
	}

	public void Resize()
	{
	}

	public Texture2D GetVideoTexture()
	{
		return null;
	}
}
