/*
 * Turns a sequence of lane and beat joints into world positions for a chain, through LaneMath.
 * Consecutive joints on the same lane merge into one straight run, so only the run's first and
 * last joints are kept, and long spans get evenly spaced extra points.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChainPolyOptimizer {
    public struct ChainJoint {
        public int lane;
        public float beat;
    }

    private List<ChainJoint> joints = new List<ChainJoint>();
    private List<Vector3> result = new List<Vector3>();
    public ChainPolyOptimizer () {
    }

    public void Add(int lane, float beat) {
        joints.Add(new ChainJoint() {
            lane = lane,
            beat = beat,
        });
    }

    public Vector3[] Compute() {
        // Fewer than two joints make no chain, so null is returned.
        if (joints.Count < 2) {
            return null;
        }

        var startJoint = joints[0];
        var extendCounter = 0;
        AddResult(startJoint);

        for (int i = 1; i < joints.Count; i ++) {
            var pastJoint = joints[i - 1];
            var thisJoint = joints[i];

            // Example with lanes 0, 0, 0, 2: the first joint is added and the next two only extend
            // the run. Lane 2 then adds the span from the first joint to the third, and the span
            // from the third to the fourth.
            if (thisJoint.lane == startJoint.lane) {
                extendCounter ++;
            } else {
                if (extendCounter > 0) {
                    AddResultSubsample(startJoint, pastJoint);
                }

                AddResultSubsample(pastJoint, thisJoint);

                startJoint = thisJoint;
                extendCounter = 0;
            }
        }

        // A run still open at the end is closed with the last joint.
        if (extendCounter > 0) {
            var endJoint = joints[joints.Count - 1];
            AddResultSubsample(startJoint, endJoint);
        }

        return result.ToArray();
    }

    private Vector3 GetPos(float lane, float beat) {
        return LaneMath.GetKeyPos(lane, beat, 0);
    }

    private void AddResult(ChainJoint joint) {
        result.Add(GetPos(joint.lane, joint.beat));
    }

    private void AddResultSubsample(ChainJoint start, ChainJoint end) {
        var startBeat = LaneMath.GetQuantizedBeat(start.beat);
        var endBeat = LaneMath.GetQuantizedBeat(end.beat);
        var beatInterval = 2;

        // Example: quantized beats 0 and 5 give floor(5 / 2) = 2 extra points, at rates 1/3 and
        // 2/3. The lerp uses the raw beats, not the quantized ones.
        var subcount = Mathf.FloorToInt((endBeat - startBeat) / beatInterval);

        if (subcount > 0) {
            for (int i = 0; i < subcount; i ++) {
                var rate = (float)(i + 1) / (float)(subcount + 1);
                result.Add(GetPos(Mathf.Lerp(start.lane, end.lane, rate),
                                  Mathf.Lerp(start.beat, end.beat, rate)
                                 ));
            }
        }
        // The end joint is added after its extra points. Each span adds its end but not its start,
        // because the previous span already added that point.
        result.Add(GetPos(end.lane, end.beat));
    }

    public void Dispose() {
        // After Dispose both lists are null, so a later Add or Compute throws.
        joints.Clear();
        joints = null;
        result.Clear();
        result = null;
    }
}
