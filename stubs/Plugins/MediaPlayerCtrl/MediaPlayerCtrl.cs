// Stand-in for EasyMovieTexture's MediaPlayerCtrl: plays a video file it can read (a path, a file:// URI or an http URL)
// without decoding it. Its length is the one of the mp4 movie header (mvhd: timescale and duration); while it plays, the
// seek position counts the frame time, held to real time as a shown video is, until it passes the length (END). A file
// it cannot read leaves it in ERROR. As the plugin does, it reads the player's state once a frame (at its Update), and a
// video found READY plays by itself when m_bAutoPlay is set (the plugin's default). Its texture is blank.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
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
	public bool m_bAutoPlay = true;
	public VideoFirstFrameReady OnVideoFirstFrameReady;

	static readonly Stopwatch clock = Stopwatch.StartNew();

	// the state read at the last Update, and the player's own
	MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	MEDIAPLAYER_STATE status = MEDIAPLAYER_STATE.NOT_READY;
	int duration;
	float position;
	double shownAt;
	bool firstFrameShown;
	float volume = 1f;
	Texture2D texture;

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return state;
	}

	public void Load(string strFileName)
	{
		UnLoad();
		try
		{
			duration = MovieLength(Read(strFileName));
			status = MEDIAPLAYER_STATE.READY;
		}
		catch (Exception e)
		{
			status = MEDIAPLAYER_STATE.ERROR;
			UnityEngine.Debug.Log("MediaPlayerCtrl: cannot load video " + strFileName + ": " + e.Message);
		}
	}

	public void UnLoad()
	{
		status = state = MEDIAPLAYER_STATE.NOT_READY;
		duration = 0;
		position = 0f;
		firstFrameShown = false;
	}

	public void Play()
	{
		if (status != MEDIAPLAYER_STATE.NOT_READY && status != MEDIAPLAYER_STATE.ERROR)
		{
			status = MEDIAPLAYER_STATE.PLAYING;
			shownAt = clock.Elapsed.TotalSeconds;
		}
	}

	public void Pause()
	{
		if (status == MEDIAPLAYER_STATE.PLAYING)
			status = MEDIAPLAYER_STATE.PAUSED;
	}

	// A stopped video plays again from its start.
	public void Stop()
	{
		if (status == MEDIAPLAYER_STATE.PLAYING || status == MEDIAPLAYER_STATE.PAUSED)
		{
			status = MEDIAPLAYER_STATE.STOPPED;
			position = 0f;
		}
	}

	public void SeekTo(int iSeek)
	{
		if (status != MEDIAPLAYER_STATE.NOT_READY && status != MEDIAPLAYER_STATE.ERROR)
			position = Mathf.Clamp(iSeek, 0, duration);
	}

	public int GetSeekPosition()
	{
		return (int)position;
	}

	public int GetDuration()
	{
		return duration;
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
		if (texture == null)
			texture = new Texture2D(2, 2);
		return texture;
	}

	void Update()
	{
		if (status == MEDIAPLAYER_STATE.PLAYING)
		{
			// the frame is shown no sooner than its frame time after the last one
			double wait = Time.deltaTime - (clock.Elapsed.TotalSeconds - shownAt);
			if (wait > 0)
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			shownAt = clock.Elapsed.TotalSeconds;
			position += Time.deltaTime * 1000f;
			if (position >= duration)
			{
				position = duration;
				status = MEDIAPLAYER_STATE.END;
			}
		}
		if (state != status)
		{
			state = status;
			if (state == MEDIAPLAYER_STATE.READY && m_bAutoPlay)
				Play();
		}
		if (state == MEDIAPLAYER_STATE.PLAYING && !firstFrameShown)
		{
			firstFrameShown = true;
			if (OnVideoFirstFrameReady != null)
				OnVideoFirstFrameReady();
		}
	}

	static byte[] Read(string fileName)
	{
		if (fileName.StartsWith("http://") || fileName.StartsWith("https://"))
		{
			using (HttpClient client = new HttpClient())
				return client.GetByteArrayAsync(fileName).Result;
		}
		return File.ReadAllBytes(fileName.StartsWith("file:") ? new Uri(fileName).LocalPath : fileName);
	}

	// The length in milliseconds of the movie header (moov/mvhd) of an mp4 file.
	static int MovieLength(byte[] data)
	{
		int moov = FindBox(data, 0, data.Length, "moov");
		int mvhd = FindBox(data, moov + 8, moov + BoxSize(data, moov), "mvhd");
		long timescale = BigEndian(data, mvhd + 20, 4);
		return (int)(BigEndian(data, mvhd + 24, 4) * 1000 / timescale);
	}

	static int FindBox(byte[] data, int from, int to, string type)
	{
		for (int at = from; at + 8 <= to; at += BoxSize(data, at))
		{
			if (Encoding.ASCII.GetString(data, at + 4, 4) == type)
				return at;
		}
		throw new InvalidDataException("no " + type + " box");
	}

	static int BoxSize(byte[] data, int at)
	{
		long size = BigEndian(data, at, 4);
		if (size < 8)
			throw new InvalidDataException("bad box size");
		return (int)size;
	}

	static long BigEndian(byte[] data, int at, int count)
	{
		long value = 0;
		for (int i = 0; i < count; i++)
			value = value << 8 | data[at + i];
		return value;
	}
}
