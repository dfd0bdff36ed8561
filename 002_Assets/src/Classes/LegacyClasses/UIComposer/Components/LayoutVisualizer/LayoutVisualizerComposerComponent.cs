/*
 * Owns a LayoutVisualizerUI instance and feeds it. Its own state supplies lane width, beat spacing
 * and scale; level meta state supplies lanes and BPM; notes visualizer state supplies scroll and
 * start offset. Playback time from the sibling video player is pushed every third frame.
 */
using UnityEngine;

public class LayoutVisualizerComposerComponent : ComposerComponent<LayoutVisualizerState> {
    public static LayoutVisualizerComposerComponent instance;

    LayoutVisualizerUI layoutUIInstance;
    ComposerVideoPlayer videoPlayer;

    int maxVisibleBeats = 20;

    void Awake () {
        // The last instance to awaken becomes the static instance.
        instance = this;
    }

    protected override void HandleSelfStateChanged (ComposingEvent parentEvent, LayoutVisualizerState state) {
        layoutUIInstance.SetLaneWidth (state.laneWidth);
        layoutUIInstance.SetBeatSpace (state.beatSpace);
        layoutUIInstance.SetScale (state.scale);
    }

    protected override void HandleOtherStateChanged (ComposingEvent parentEvent, IComposerState state) {
        if (state is LevelMetaComposerState) {
            layoutUIInstance.SetLanes ((state as LevelMetaComposerState).lanes);
            layoutUIInstance.SetBPM ((state as LevelMetaComposerState).bpm);
        }
        if (state is NotesVisualizerComposerState) {
            layoutUIInstance.SetScroll ((state as NotesVisualizerComposerState).scroll);
            layoutUIInstance.SetStartOffset ((state as NotesVisualizerComposerState).startOffset);
        }
    }

    protected override void InitializeComposerComponent () {
        videoPlayer = GetComponent<ComposerVideoPlayer>();

        // The UI is built from a prefab found through MidiComposer and parented under this object;
        // if there is no prefab, none is created.
        GameObject prefab = MidiComposer.instance.SearchPrefab<LayoutVisualizerUI>();
        if (prefab != null) {
            layoutUIInstance = ((GameObject)GameObject.Instantiate (prefab)).GetComponent<LayoutVisualizerUI>();
            layoutUIInstance.transform.SetParent (gameObject.transform);
        }
        // Default state: 50-unit lanes, 50 units per beat and two bars per beat.
        CurrentState.laneWidth = 50;
        CurrentState.beatSpace = 50;
        CurrentState.scale = 2;
    }

    void Update () {
        // Time is pushed only on frames whose count is divisible by 3.
        if (Time.frameCount % 3 == 0) {
            layoutUIInstance.SetTime (videoPlayer.GetTime());
        }
    }
}
