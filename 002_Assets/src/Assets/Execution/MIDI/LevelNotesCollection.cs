/*
 * Stores every note of a level in one array indexed by id, which grows by one slot per Alloc and
 * never shrinks. Ids therefore stay stable, and chain links can refer to other notes by index.
 * Counting and searching skip notes that are inactive or have no owner. Clone and DeserializeFrom
 * both rebuild the owner back-references that notes need to follow their links.
 */
using System;
using System.IO;
using UnityEngine;

// The notes of a level variant; a note's id is its index in rawData, and a freed note stays there inactive.
public class LevelNotesCollection
{
    public LevelNoteData[] rawData = new LevelNoteData[0];

    public int ActiveCount
    {
        get
        {
            int count = 0;
            foreach (var note in rawData)
            {
                if (note.IsValidAndActive)
                    ++count;
            }
            return count;
        }
    }

    public int Alloc()
    {
        int id = rawData.Length;
        // Array.Resize copies the whole array, so each Alloc takes time in proportion to the note
        // count.
        Array.Resize(ref rawData, id + 1);
        rawData[id] = new LevelNoteData { id = id, owner = this, active = true, nextChainNoteId = -1, previousChainNoteId = -1, rootChainNoteId = -1 };
        return id;
    }

    // Finds the active note at this lane and beat.
    public bool Search(int lane, float beat, out int idx)
    {
        foreach (var note in rawData)
        {
            // Beats match within 0.001 to allow for float rounding, and the first match in id
            // order wins.
            if (note.IsValidAndActive && note.lane == lane && Mathf.Abs(note.beat - beat) < 0.001f)
            {
                idx = note.id;
                return true;
            }
        }
        idx = -1;
        return false;
    }

    public LevelNotesCollection Clone()
    {
        // Array.Clone copies the structs, but each copy still points at the old collection until
        // its owner is reset below.
        var clone = new LevelNotesCollection { rawData = (LevelNoteData[])rawData.Clone() };
        for (int i = 0; i < clone.rawData.Length; ++i)
            clone.rawData[i].owner = clone;
        return clone;
    }

    public void SerializeTo(BinaryWriter writer)
    {
        // Neither id nor owner is written; DeserializeFrom takes the id from the position and sets
        // the owner itself.
        writer.Write(rawData.Length);
        foreach (var note in rawData)
        {
            writer.Write(note.active);
            writer.Write(note.lane);
            writer.Write(note.beat);
            writer.Write(note.isChain);
            writer.Write(note.isFlick);
            writer.Write(note.flickDirection);
            writer.Write(note.nextChainNoteId);
            writer.Write(note.previousChainNoteId);
            writer.Write(note.rootChainNoteId);
        }
    }

    public static LevelNotesCollection DeserializeFrom(BinaryReader reader)
    {
        // Fields must be read in exactly the order SerializeTo writes them.
        var notes = new LevelNotesCollection { rawData = new LevelNoteData[reader.ReadInt32()] };
        for (int i = 0; i < notes.rawData.Length; ++i)
        {
            notes.rawData[i] = new LevelNoteData
            {
                id = i,
                owner = notes,
                active = reader.ReadBoolean(),
                lane = reader.ReadInt32(),
                beat = reader.ReadSingle(),
                isChain = reader.ReadBoolean(),
                isFlick = reader.ReadBoolean(),
                flickDirection = reader.ReadInt32(),
                nextChainNoteId = reader.ReadInt32(),
                previousChainNoteId = reader.ReadInt32(),
                rootChainNoteId = reader.ReadInt32(),
            };
        }
        return notes;
    }
}
