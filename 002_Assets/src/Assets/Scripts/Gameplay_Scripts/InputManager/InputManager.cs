/*
 * Each frame rebuilds the hit spot list from zero out of Input.touches, while one Finger record
 * per id from 0 to 19 lasts across frames. A touch counts as beginning when Unity reports Began or
 * when its finger is not marked down. Stationary and Moved both become Moved. Fingers missing from
 * the frame's touches are closed out afterwards: a still-down one is marked Ended, and an Ended
 * one goes to Canceled.
 */
using UnityEngine;

// The frame's touches as hit spots (a held finger counts as moving), and each finger's history since it went down;
// read before the tap bar and the notes read them.
[DefaultExecutionOrder(-100)]
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// This bounds both the finger ids kept and the hit spots per frame; a touch with a higher id
    /// is dropped.
    /// </summary>
    const int maxFingers = 20;

    public struct HitSpot
    {
        public TouchPhase phase;
        public Vector2 touchPos;
        public bool used;
        public int fingerId;
    }

    public struct Finger
    {
        public bool down;
        public bool usingForDrag;
        public bool isTapCapturedSinceBegan;
        public float timeSinceBegin;
        // The finger's phase as followed from frame to frame: Ended on the frame after it lifts, Canceled after that.
        public TouchPhase simulatedPhase;
    }

    public class TouchInput
    {
        public Finger[] fingers = new Finger[maxFingers];
    }

    [System.NonSerialized]
    public HitSpot[] hitSpots = new HitSpot[maxFingers];
    [System.NonSerialized]
    public int hitSpotsCount;
    [System.NonSerialized]
    public TouchInput touchInput = new TouchInput();

    void Update()
    {
        // This marks the ids present this frame, so the second loop can tell which fingers
        // vanished without an Ended touch.
        bool[] seen = new bool[maxFingers];
        hitSpotsCount = 0;
        foreach (Touch touch in Input.touches)
        {
            int id = touch.fingerId;
            if (id < 0 || id >= maxFingers || hitSpotsCount >= hitSpots.Length)
            {
                continue;
            }
            seen[id] = true;
            // A Moved touch on a finger that is not marked down is treated as a new press, for
            // example one whose Began was missed or one that follows an Ended touch.
            bool began = touch.phase == TouchPhase.Began || !touchInput.fingers[id].down;
            bool ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            if (began)
            {
                // Replacing the whole record clears timeSinceBegin, usingForDrag and
                // isTapCapturedSinceBegan for the new press.
                touchInput.fingers[id] = new Finger { down = true, simulatedPhase = TouchPhase.Began };
            }
            else
            {
                touchInput.fingers[id].timeSinceBegin += Time.deltaTime;
                touchInput.fingers[id].simulatedPhase = ended ? TouchPhase.Ended : TouchPhase.Moved;
            }
            // A touch that begins and ends in the same frame is left with down false and
            // simulatedPhase Began.
            touchInput.fingers[id].down = !ended;
            hitSpots[hitSpotsCount++] = new HitSpot
            {
                phase = began ? TouchPhase.Began : ended ? TouchPhase.Ended : TouchPhase.Moved,
                touchPos = touch.position,
                fingerId = id
            };
        }
        for (int id = 0; id < maxFingers; id++)
        {
            if (seen[id])
            {
                continue;
            }
            // A finger that is still down but absent this frame was lost without an Ended touch,
            // so it is ended here.
            if (touchInput.fingers[id].down)
            {
                touchInput.fingers[id].down = false;
                touchInput.fingers[id].simulatedPhase = TouchPhase.Ended;
            }
            else if (touchInput.fingers[id].simulatedPhase == TouchPhase.Ended)
            {
                touchInput.fingers[id].simulatedPhase = TouchPhase.Canceled;
            }
        }
    }
}
