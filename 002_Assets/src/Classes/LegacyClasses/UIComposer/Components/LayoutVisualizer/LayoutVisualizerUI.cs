/*
 * Lays out the lane columns and forwards spacing, scroll, scale, BPM, time and offset to the
 * LayoutVisualizerBars root. Scrolling moves that root instead of the bars, and a change of lane
 * count or width repositions the lane sprites and resizes the bars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LayoutVisualizerUI : MonoBehaviour {
    public LayoutVisualizerLane lanePrefab;
    public GameObject lanesRoot;
    public LayoutVisualizerBars barsRoot;

    float beatSpace;
    float scroll;
    float laneWidth;
    int scale;
    float bpm;

    void RepositionBars () {
        // Shifts the bars down by scroll beats: scroll 3 with beatSpace 50 gives -150, which
        // brings the beat-3 bar to the origin.
        barsRoot.transform.localPosition = new Vector3 (0, - scroll * beatSpace, 0);
    }

    public void SetBeatSpace (float space) {
        beatSpace = space;
        barsRoot.SetBeatSpace (space);
        RepositionBars ();
    }

    public void SetScroll (float scroll) {
        this.scroll = scroll;
        barsRoot.SetScroll (scroll);
        RepositionBars ();
    }

    public void SetLaneWidth (float width) {
        laneWidth = width;
        barsRoot.SetLaneWidth (width);
        UpdateLanes ();
    }

    public void SetScale (int scale) {
        this.scale = scale;
        barsRoot.SetScale (scale);
    }

    public void SetBPM (float bpm) {
        this.bpm = bpm;
        barsRoot.SetBPM (bpm);
    }

    public void SetTime (float time) {
        barsRoot.SetTime (time);
    }

    public void SetStartOffset (float startOffset) {
        barsRoot.SetStartOffset (startOffset);
    }

    /// <summary>
    /// Rebuilds all lane objects: old children are collected before DestroyImmediate, then new
    /// lanes are created with indices 0 through lanes-1.
    /// </summary>
    public void SetLanes (int lanes) {
        Queue<Transform> destroyQueue = new Queue<Transform>();

        for (int i = 0; i < lanesRoot.transform.childCount; i++) {
            destroyQueue.Enqueue (lanesRoot.transform.GetChild(i));
        }

        while (destroyQueue.Count > 0) {
            GameObject.DestroyImmediate((destroyQueue.Dequeue()).gameObject);
        }
        
        for (int i = 0; i < lanes; i ++) {
            LayoutVisualizerLane laneUI = GameObject.Instantiate(lanePrefab);
            laneUI.laneIndex = i;
            laneUI.transform.SetParent(lanesRoot.transform);
            laneUI.transform.localScale = Vector3.one;
        }

        // Lanes are positioned first, then the bars are widened to match the new count.
        UpdateLanes();
        barsRoot.SetLanes(lanes);
    }

    void UpdateLanes () {
        for (int i = 0; i < lanesRoot.transform.childCount; i ++) {
            Transform laneTransform = lanesRoot.transform.GetChild(i);

            LayoutVisualizerLane lane = laneTransform.GetComponent<LayoutVisualizerLane>();
            // Lane i is centred at laneWidth*(i+0.5) and its sprite fills 90% of the width: width
            // 50 puts lane 2 at 125 with a 45-wide sprite.
            lane.transform.localPosition = new Vector3 (laneWidth * 0.5f + laneWidth * i, 0, 0);
            
            Vector3 s = lane.sprite.transform.localScale;
            s.x = laneWidth * 0.9f;
            lane.sprite.transform.localScale = s;
        }
    }
}
