/*
 * One clickable lane column, tinted with laneColor on Awake; a click reports its laneIndex, which
 * LayoutVisualizerUI.SetLanes assigns, to ComposingInputController.
 */
using UnityEngine;

public class LayoutVisualizerLane : MonoBehaviour {
    [System.NonSerialized]
    public int laneIndex;

    public UISprite sprite;

    public Color laneColor;

    void Awake () {
        sprite.color = laneColor;
    }

    void OnClick () {
        ComposingInputController.SignalOnLaneClick (laneIndex);
    }
}
