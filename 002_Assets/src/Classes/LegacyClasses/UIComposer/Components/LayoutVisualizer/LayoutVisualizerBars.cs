/*
 * Keeps LayoutVisualizerBar children across the visible beat range, one bar every 1/scale beats,
 * placed beatSpace units apart per beat. A change of spacing or scale rebuilds all bars; a scroll
 * change destroys only the bars that left the range and adds the missing ones. SetTime converts
 * playback time into a beat and highlights the whole-beat bar near it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LayoutVisualizerBars : MonoBehaviour {
    public enum LayoutVisualizerBarType {
        MainBeat,
        RegularBeat,
        SubBeat,
    }

    public LayoutVisualizerBar barPrefab;

    float laneWidth;
    int lanes;
    float beatSpace;
    float scroll;
    int scale;

    float bpm;
    float startOffset;

    float time;
    float beat;

    void DestroyBars () {
        // Children are gathered first and destroyed afterwards, because DestroyImmediate shrinks
        // childCount while the loop would still be reading it.
        Queue<LayoutVisualizerBar> destroyQueue = new Queue<LayoutVisualizerBar> ();

        for (int i = 0; i < transform.childCount; i ++) {
            LayoutVisualizerBar bar = transform.GetChild(i).GetComponent<LayoutVisualizerBar>();
            destroyQueue.Enqueue (bar);
        }

        while (destroyQueue.Count > 0) {
            GameObject.DestroyImmediate ((destroyQueue.Dequeue()).gameObject);
        }
    }

    void CullBars () {
        // Without positive spacing or a nonzero scale no range can be computed, so the existing
        // bars are left as they are.
        if (beatSpace <= 0) {
            return;
        }
        if (scale == 0) {
            return;
        }

        // Step in beats, e.g. scale 2 gives half-beat bars.
        float cull = 1.0f / scale;

        // min is scroll rounded up to the next step, and max adds the root's height in beats:
        // scroll 3.3, scale 2, height 1000 and beatSpace 50 give 3.5 to 23.3.
        float min = Mathf.Ceil(scroll * scale) / scale;
        float max = scroll + GetComponentInParent<UIRoot>().manualHeight / beatSpace;

        List<float> barIndices = new List<float>();
        Queue<LayoutVisualizerBar> destroyQueue = new Queue<LayoutVisualizerBar>();

        for (int i=0; i < transform.childCount; i++) {
            LayoutVisualizerBar bar = transform.GetChild(i).GetComponent<LayoutVisualizerBar>();
            if (bar.beatIndex < min || bar.beatIndex > max) {
                destroyQueue.Enqueue(bar);
            }
            else {
                barIndices.Add(bar.beatIndex);
            }
        }

        while (destroyQueue.Count > 0) {
            GameObject.DestroyImmediate((destroyQueue.Dequeue()).gameObject);
        }

        for (float i = min; i <= max; i+= cull) {
            // Indices that already have a bar are skipped, and negative beats get no bar.
            if (barIndices.Contains(i)) {
                continue;
            }
            if (i < 0) {
                continue;
            }

            LayoutVisualizerBar bar = GameObject.Instantiate(barPrefab);
            bar.transform.SetParent(transform);
            // Bar y is beatSpace per beat; LayoutVisualizerUI shifts this whole root by the
            // scroll.
            bar.transform.localPosition = new Vector3(0, beatSpace * i, 0);
            bar.transform.localScale = Vector3.one;
            bar.SetBeatIndex(i);
        }

        // Applies the lane count and width to every bar, new ones included.
        UpdateBars();
    }

    void UpdateBars () {
        for (int i = 0; i < transform.childCount; i ++) {
            LayoutVisualizerBar bar = transform.GetChild(i).GetComponent<LayoutVisualizerBar>();

            bar.SetLanes (lanes);
            bar.SetLaneWidth(laneWidth);
        }
    }

    public void SetLaneWidth (float laneWidth) {
        this.laneWidth = laneWidth;
        UpdateBars();
    }

    public void SetLanes (int lanes) {
        this.lanes = lanes;
        UpdateBars();
    }

    public void SetBeatSpace (float beatSpace) {
        this.beatSpace = beatSpace;
        // Spacing changes every bar's position, so all bars are rebuilt.
        DestroyBars();
        CullBars ();
    }

    public void SetScroll (float scroll) {
        this.scroll = scroll;
        CullBars ();
    }

    public void SetScale (int scale) {
        this.scale = scale;
        // Scale changes which indices exist, so all bars are rebuilt.
        DestroyBars ();
        CullBars ();
    }

    public void SetBPM (float bpm) {
        // Only stored; it takes effect on the next SetTime.
        this.bpm = bpm;
    }

    public void SetStartOffset (float startOffset) {
        this.startOffset = startOffset;
    }

    public void SetTime (float time) {
        this.time = time;

        if (bpm > 0) {
            // Beats since startOffset, e.g. time 10, offset 1 and bpm 120 give 18; when bpm is not
            // positive, the previous beat is kept.
            beat = (time - startOffset) * bpm / 60;
        }

        for (int i = 0; i < transform.childCount; i ++) {
            LayoutVisualizerBar bar = transform.GetChild(i).GetComponent<LayoutVisualizerBar>();
            
            // Only whole-beat bars are highlighted, and only within 0.15 beats of the current
            // beat.
            if (bar.beatIndex % 1 == 0) {
                if (Mathf.Abs (bar.beatIndex - beat) < 0.15f) {
                    bar.HighlightBeatOn();
                }
                else {
                    bar.HighlightBeatOff();
                }
            }
        }
    }
}
