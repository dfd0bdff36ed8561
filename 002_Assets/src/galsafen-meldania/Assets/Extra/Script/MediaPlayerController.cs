/*
 * Drives a MediaPlayerCtrl through two state machines and raises an event whenever either changes:
 * playback holds what the caller wants, and streaming holds the health of the loaded source.
 * Callers load a source with ChangeStreamingURL and then call Play, Pause, Resume or Stop, which
 * only record the wanted state. Each frame, OnUpdate compares both states with the player's actual
 * state and issues the matching player commands. It also times out slow loads and detects stalls
 * from an unchanging seek position. It keeps the last good position in milliseconds so a reloaded
 * source can seek back to it.
 */
using System;
using UnityEngine;

public class MediaPlayerController : MonoBehaviour {
    /// <summary>
    /// When true, OnUpdate skips its check for the player reaching END, so neither state is
    /// switched to Ended.
    /// </summary>
    public bool noEnd;
    public enum PlaybackState {
        None,
        Playing,
        Pausing,
        Stopped,
        Ended
    }

    public enum StreamingState {
        None,
        Loading,
        Error,
        Streaming,
        ReadyToResume,
        Ended
    }

    /// <summary>
    /// Queried from the player on every access rather than cached.
    /// </summary>
    MediaPlayerCtrl.MEDIAPLAYER_STATE MediaPlayerState { get { return mediaPlayer.GetCurrentState(); } }

    public event Action<PlaybackState, PlaybackState> PlaybackStateChanged;

    public event Action<StreamingState, StreamingState> StreamingStateChanged;

    public event Action<YoutubeQualityPreset> YoutubeQualityChanged;

    PlaybackState _statePlayback;

    public PlaybackState StatePlayback {
        get {
            return _statePlayback;
        }

        set {
            // Assigning the current value does nothing and raises no event; otherwise handlers
            // receive the old and the new value.
            if (_statePlayback == value) {
                return;
            }

            var oldValue = _statePlayback;
            _statePlayback = value;

            if (PlaybackStateChanged != null) {
                PlaybackStateChanged(oldValue, _statePlayback);
            }
        }
    }

    StreamingState _stateStreaming;

    public StreamingState StateStreaming {
        get {
            return _stateStreaming;
        }

        set {
            if (_stateStreaming == value) {
                return;
            }

            var oldValue = _stateStreaming;
            _stateStreaming = value;

            if (StreamingStateChanged != null) {
                StreamingStateChanged(oldValue, _stateStreaming);
            }
        }
    }

    public float HaltElapsedTime { get; private set; }

    public float StreamingTime {
        // Seconds derived from the stored millisecond position, e.g. 12345 ms reads as 12.345; 0
        // when no position has been recorded.
        get { return lastStreamingSeekPosition.HasValue ? (lastStreamingSeekPosition.Value / 1000f) : 0; }
        // Setting 2.5 stores 2500 ms and resets the play timer and the auto-seek latch, so the
        // next PLAYING frame more than 1.5 s away from it seeks there.
        set { lastStreamingSeekPosition = (int)(value * 1000); playTimeSinceResume = 0; autoSeekElapsed = 0; }
    }

    /// <summary>
    /// Moves the remembered position back by rollback seconds, clamped at 0: 3000 ms with a
    /// rollback of 5 gives -2000, then 0. Clearing autoSeekElapsed allows one new corrective seek.
    /// Does nothing until a position exists.
    /// </summary>
    public void Rollback(float rollback) {
        if (lastStreamingSeekPosition.HasValue) {
            lastStreamingSeekPosition = lastStreamingSeekPosition - (int)(rollback * 1000);

            if (lastStreamingSeekPosition < 0) {
                lastStreamingSeekPosition = 0;
            }

            autoSeekElapsed = 0;
        }
    }

    /// <summary>
    /// True while an asynchronous URL or cache request is outstanding; during it, OnUpdate skips
    /// the READY check and the load timeout.
    /// </summary>
    bool requestingUrl;
    /// <summary>
    /// Set by ChangeYoutubeQuality and cleared in OnUpdate once the new source is READY; while set,
    /// ChangeStreamingURL fetches a new source instead of reusing the last URL.
    /// </summary>
    bool changingYoutubeQuality;

    public MediaPlayerCtrl mediaPlayer;

    /// <summary>
    /// Last known playback position in milliseconds; null until first recorded and again after the
    /// video ends.
    /// </summary>
    int? lastStreamingSeekPosition;
    /// <summary>
    /// Seconds the seek position has stayed unchanged while playing; loadingThreshold counts
    /// seconds spent in Loading without READY.
    /// </summary>
    float haltThreshold = 0;
    float loadingThreshold = 0;

    int haltStartSeekPosition;

    string lastStreamingUrl;
    string lastYoutubeVideoId;
    YoutubeQualityPreset lastYoutubeQuality;

    int tryRecoverTotal;
    /// <summary>
    /// Retries since the last detected stall; a nonzero value also makes a READY source wait in
    /// ReadyToResume.
    /// </summary>
    int tryRecoverSinceHalt;
    float playTimeSinceResume;
    int resumeCount;
    /// <summary>
    /// Corrective-seek latch: 0 allows one SeekTo toward the remembered position, and -1 suppresses
    /// more seeks until a reset.
    /// </summary>
    float autoSeekElapsed;

    bool disableAudio;

    public void SetMediaPlayer(MediaPlayerCtrl mediaPlayer) {
        this.mediaPlayer = mediaPlayer;
    }
    
    /// <summary>
    /// Sets streaming to Loading and playback to Pausing, then chooses how to load. It reloads
    /// streamingUrl directly while fewer than two retries have run, no new URL is forced and no
    /// quality change is pending. Otherwise it requests a fresh source for the remembered video id
    /// and quality, either a stream URL or a local cache file, depending on
    /// ApplicationHelper.ShouldUseVideoStreaming. Null id or quality arguments keep the previous
    /// values.
    /// </summary>
    public void ChangeStreamingURL(string streamingUrl, bool forceRequestNewVideoUrl = false, string youtubeVideoId = null, YoutubeQualityPreset youtubeQuality = null) {
        StateStreaming = StreamingState.Loading;
        StatePlayback = PlaybackState.Pausing;

        lastStreamingUrl = streamingUrl;
        if (youtubeVideoId != null) {
            lastYoutubeVideoId = youtubeVideoId;
        }
        if (youtubeQuality != null) {
            lastYoutubeQuality = youtubeQuality;
        }

        if (tryRecoverSinceHalt < 2 && !forceRequestNewVideoUrl && !changingYoutubeQuality) {
            mediaPlayer.Load(lastStreamingUrl);
        } else if (ApplicationHelper.ShouldUseVideoStreaming) {
            requestingUrl = true;

            Meldania.Extra.Youtube.RequestVideoAsync(lastYoutubeVideoId, lastYoutubeQuality, url => {
                // Something moved the state away from Loading before the result arrived, so the
                // result is dropped.
                if (StateStreaming != StreamingState.Loading) {
                    return;
                }

                // An empty result fails the load; clearing requestingUrl lets OnUpdate's checks
                // run again.
                if (string.IsNullOrEmpty(url)) {
                    requestingUrl = false;
                    StateStreaming = StreamingState.Error;
                    mediaPlayer.UnLoad();
                    return;
                }

                lastStreamingUrl = url;
                mediaPlayer.Load(lastStreamingUrl);
                requestingUrl = false;
            }, false);
        } else {
            requestingUrl = true;

            Meldania.Extra.Youtube.CacheVideo(lastYoutubeVideoId, lastYoutubeQuality, cachePath => {
                if (StateStreaming != StreamingState.Loading) {
                    return;
                }

                if (string.IsNullOrEmpty(cachePath)) {
                    requestingUrl = false;
                    StateStreaming = StreamingState.Error;
                    mediaPlayer.UnLoad();
                    return;
                }

                // The cache path is turned into an absolute URI for the player.
                lastStreamingUrl = MeldaniaCache.GetAbsoluteCacheUri(cachePath);
                mediaPlayer.Load(lastStreamingUrl);
                requestingUrl = false;
            }, null);
        }
    }

    /// <summary>
    /// Returns false for null or for the key already in use. Otherwise it unloads and reloads the
    /// remembered video at the new quality, and OnUpdate finishes the change once the source is
    /// READY.
    /// </summary>
    public bool ChangeYoutubeQuality(YoutubeQualityPreset youtubeQuality) {
        if (youtubeQuality == null) {
            return false;
        }
        if (lastYoutubeQuality != null && lastYoutubeQuality.key == youtubeQuality.key) {
            return false;
        }

        changingYoutubeQuality = true;
        mediaPlayer.UnLoad();
        ChangeStreamingURL(null, true, null, youtubeQuality);
        return true;
    }

    protected virtual void OnStart() {

    }

    /// <summary>
    /// The counters rise after the reload, so the first two retries reuse the URL and the third
    /// requests a new one.
    /// </summary>
    public void TryRecoverFromHalt() {
        mediaPlayer.UnLoad();
        ChangeStreamingURL(lastStreamingUrl);
        tryRecoverTotal++;
        tryRecoverSinceHalt++;
    }

    /// <summary>
    /// Acts only from ReadyToResume; resetting the play timer and the latch lets the remembered
    /// position be sought once more.
    /// </summary>
    public void ResumeFromHalt() {
        if (StateStreaming != StreamingState.ReadyToResume) {
            return;
        }

        StateStreaming = StreamingState.Streaming;
        resumeCount++;
        playTimeSinceResume = 0;
        autoSeekElapsed = 0;
    }

    /// <summary>
    /// Stages run in a fixed order each frame: player error, loading, stall detection, error
    /// recovery, end of video, then applying the wanted playback. Each stage sees the changes
    /// earlier stages made in that frame.
    /// </summary>
    protected virtual void OnUpdate() {
        if (MediaPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR) {
            StateStreaming = StreamingState.Error;
            mediaPlayer.UnLoad();
        }

        //加载中
        if (StateStreaming == StreamingState.Loading) {
            if (!requestingUrl) {
                if (MediaPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.READY) {
                    loadingThreshold = 0;
                    // A retry or quality change waits in ReadyToResume, whereas a first load
                    // streams at once.
                    StateStreaming = (tryRecoverSinceHalt > 0 || changingYoutubeQuality) ? StreamingState.ReadyToResume : StreamingState.Streaming;
                    if (changingYoutubeQuality) {
                        mediaPlayer.Play();

                        if (lastStreamingSeekPosition.HasValue) {
                            mediaPlayer.SeekTo(lastStreamingSeekPosition.Value);
                        }

                        changingYoutubeQuality = false;

                        if (YoutubeQualityChanged != null) {
                            YoutubeQualityChanged(lastYoutubeQuality);
                        }

                        // A quality change does not wait for the caller and resumes right away.
                        ResumeFromHalt();
                    }
                } else {
                    loadingThreshold += Time.deltaTime;

                    // Gives up after more than 10 seconds without READY, about 600 frames at 60
                    // fps.
                    if (loadingThreshold > 10f) {
                        loadingThreshold = 0;
                        StateStreaming = StreamingState.Error;
                        mediaPlayer.UnLoad();
                    }
                }
            }
        }

        if (StateStreaming == StreamingState.Streaming) {
            if (MediaPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY) {
                StateStreaming = StreamingState.Error;
            }
            if (MediaPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) {
                // More than 1.5 s from the remembered position, as after a reload: seek once and
                // keep the remembered value rather than overwrite it.
                if (lastStreamingSeekPosition.HasValue && Mathf.Abs(lastStreamingSeekPosition.Value - mediaPlayer.GetSeekPosition()) > 1500) {
                    if (autoSeekElapsed == 0) {
                        mediaPlayer.SeekTo(lastStreamingSeekPosition.Value);
                    }

                    autoSeekElapsed = -1;
                } else {
                    playTimeSinceResume += Time.deltaTime;

                    // The previous frame's position is kept to tell whether playback advanced.
                    int? lastLastStreamingSeekPosition = lastStreamingSeekPosition;
                    lastStreamingSeekPosition = mediaPlayer.GetSeekPosition();

                    if (StatePlayback == PlaybackState.Playing) {
                        if (lastLastStreamingSeekPosition.HasValue && lastLastStreamingSeekPosition.Value == lastStreamingSeekPosition.Value) {
                            haltThreshold += Time.deltaTime;
                        } else {
                            haltThreshold = 0;
                        }

                        // A 5 s tolerance during the first 5 s after play or resume, then 0.5 s,
                        // so start-up buffering is not taken for a stall.
                        float haltPingThreshold = playTimeSinceResume > 5 ? 0.5f : 5;

                        // On a stall the retry count restarts and the player is unloaded, but the
                        // remembered position is kept for the reload.
                        if (haltThreshold >= haltPingThreshold) {
                            haltThreshold = 0;
                            tryRecoverSinceHalt = 0;
                            StateStreaming = StreamingState.Error;
                            haltStartSeekPosition = lastStreamingSeekPosition.Value;
                            mediaPlayer.UnLoad();
                        }
                    }
                }
            }
        }

        if (StateStreaming == StreamingState.Error) {
            // A failed source whose player becomes READY again is offered for resuming.
            if (MediaPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.READY) {
                StateStreaming = StreamingState.ReadyToResume;
            }
        }

        if (!noEnd) {
            if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.END) {
                StatePlayback = PlaybackState.Ended;
                StateStreaming = StreamingState.Ended;
                lastStreamingSeekPosition = null;
            }
        }

        if (StateStreaming == StreamingState.ReadyToResume) {
            //wait until PAUSED

            if (MediaPlayerState != MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED) {
                StatePlayback = PlaybackState.Pausing;
            }
        }

        if (StateStreaming == StreamingState.Streaming) {
            // Warm-up plays muted until 0.5 s of PLAYING time has passed, then seeks to 1 ms,
            // restores the volume and stops.
            if (warmingUp) {
                if (warmUpCountDown <= 0) {
                    warmingUp = false;
                    mediaPlayer.SeekTo(1);
                    lastStreamingSeekPosition = 1;
                    mediaPlayer.SetVolume(1f);
                    mediaPlayer.Stop();
                } else if (MediaPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) {
                    warmUpCountDown -= Time.deltaTime;
                    mediaPlayer.Resize();
                } else {
                    mediaPlayer.SetVolume(0f);
                    mediaPlayer.Play();
                }
            } else if (StatePlayback == PlaybackState.Playing) {
                if (MediaPlayerState != MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) {
                    // Shows the renderer again if WarmUp hid it.
                    var videoRenderer = gameObject.GetComponent<Renderer>();

                    if (videoRenderer != null) {
                        videoRenderer.enabled = true;
                    }

                    mediaPlayer.Play();
                }

                // Resize is repeated during the first second after play or resume.
                if (playTimeSinceResume < 1) { //to avoid brief flickering
                    mediaPlayer.Resize();
                }
            } else if (StatePlayback == PlaybackState.Stopped && MediaPlayerState != MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED) {
                mediaPlayer.Stop();
            }
        }

        if (StatePlayback == PlaybackState.Pausing) {
            // Warm-up playback is exempt from pausing.
            if (!warmingUp && MediaPlayerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) {
                mediaPlayer.Pause();
            }
        }
    }

    public void DisableAudio() {
        disableAudio = true;
    }

    [NonSerialized]
    public float warmUpCountDown;

    [NonSerialized]
    public bool warmingUp;

    /// <summary>
    /// Prepares a muted, hidden playback that the Streaming stage of OnUpdate carries out.
    /// </summary>
    public void WarmUp() {
        warmingUp = true;
        warmUpCountDown = 0.5f;
        mediaPlayer.SetVolume(0f);

        var videoRenderer = gameObject.GetComponent<Renderer>();

        if (videoRenderer != null) {
            videoRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Only records the wanted state for OnUpdate, and resetting the timer restores the longer 5 s
    /// stall tolerance.
    /// </summary>
    public void Play() {
        StatePlayback = PlaybackState.Playing;
        playTimeSinceResume = 0;
    }

    public void Pause() {
        StatePlayback = PlaybackState.Pausing;
    }

    public void Resume() {
        StatePlayback = PlaybackState.Playing;
        playTimeSinceResume = 0;
    }

    public void Stop() {
        StatePlayback = PlaybackState.Stopped;
    }

    void Start() {
        OnStart();
    }

    /// <summary>
    /// Forwards each frame to the overridable OnUpdate.
    /// </summary>
    void Update() {
        OnUpdate();
    }
}
