/*
 * Layout settings for the visualizer, written and read as three fields in a fixed order; Clone
 * copies those fields.
 */
using UnityEngine;
using System.IO;

public class LayoutVisualizerState : IComposerState, IStackableComposerState {
    public float laneWidth;
    public float beatSpace;
    public int scale;

    public int SerializeVersion {
        get { return 1; }
    }

    public void SerializeTo (BinaryWriter write) {
        write.Write (laneWidth);
        write.Write (beatSpace);
        write.Write (scale);
    }

    /// <summary>
    /// Reads must follow the write order laneWidth, beatSpace, scale; the version argument is not
    /// consulted.
    /// </summary>
    public void DeserializeFrom (BinaryReader reader, int version) {
        laneWidth = reader.ReadSingle ();
        beatSpace = reader.ReadSingle ();
        scale = reader.ReadInt32 ();
    }
    
    public object Clone () {
        return new LayoutVisualizerState () {
            laneWidth = this.laneWidth,
            beatSpace = this.beatSpace,
            scale = this.scale,
        };
    }
}
