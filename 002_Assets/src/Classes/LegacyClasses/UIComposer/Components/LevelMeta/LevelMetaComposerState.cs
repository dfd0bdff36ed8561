/*
 * Level metadata of BPM, difficulty and lane count, written and read in that order; Clone copies
 * the three fields.
 */
using UnityEngine;
using System.IO;

public class LevelMetaComposerState : IComposerState {
    public float bpm;
    public int difficulty;
    public int lanes;

    public int SerializeVersion {
        get { return 1; }
    }

    public void SerializeTo (BinaryWriter write) {
        write.Write (bpm);
        write.Write (difficulty);
        write.Write (lanes);
    }

    /// <summary>
    /// Reads must follow SerializeTo's order; the version argument is not consulted.
    /// </summary>
    public void DeserializeFrom (BinaryReader reader, int version) {
        bpm = reader.ReadSingle ();
        difficulty = reader.ReadInt32 ();
        lanes = reader.ReadInt32 ();
    }
    
    public object Clone () {
        return new LevelMetaComposerState () {
            bpm = this.bpm,
            difficulty = this.difficulty,
            lanes = this.lanes,
        };
    }
}
