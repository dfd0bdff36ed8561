/*
 * Reads a MIDI file into the composer's notes. Import only records the path and callback on
 * MidiComposer's static fields; ImportNow does the reading. It merges all tracks in time order and
 * builds a fresh note collection, plus a new bpm when a tempo is found. It then replaces the
 * level's notes and commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Midi;
using UnityEngine;

/// <summary>
/// MidiImporter contains all logic to import an Midi-file.
/// </summary>
public class MidiImporter
{
    // The inverses of MidiExporter's GetNoteId (by lane) and GetVelocity (by flick direction).
    static readonly int[] laneNoteIds = { 0, 2, 4, 5, 7, 9, 11 };
    /// <summary>
    /// The index is the flick direction; index 0 (velocity 100) also stands for no flick.
    /// </summary>
    static readonly int[] flickVelocities = { 100, 90, 70, 50, 30, 10 };

    public static void Import(string filePath, Action callback = null)
    {
        MidiComposer.filePathToImport = filePath;
        MidiComposer.filePathToImportCallback = callback;
    }

    // Replaces the notes being edited with the file's, read as MidiExporter writes them: a tap at note 24 + lane key
    // (its velocity the flick), chain segments an octave higher per chain (1 to 7 in turn); the tempo gives the bpm.
    public static void ImportNow(string filePath)
    {
        MidiFile midiFile;
        try
        {
            // A file that cannot be parsed is logged, and the level is left unchanged.
            midiFile = new MidiFile(filePath, false);
        }
        catch (Exception e)
        {
            Debug.LogError("Cannot import " + filePath + ": " + e.Message);
            return;
        }
        var notes = new LevelNotesCollection();
        // Holds the last note id seen for each chain octave, so the next note in that octave links
        // after it.
        var chainEnds = new Dictionary<int, int>();
        int nextChainValue = 1;
        float bpm = 0;

        // OrderBy is stable, so events at the same tick keep their track order.
        foreach (var midiEvent in midiFile.Events.SelectMany(track => track).OrderBy(e => e.AbsoluteTime))
        {
            if (midiEvent is TempoEvent tempo)
                bpm = (float)Math.Round(tempo.Tempo, 2);
            if (!MidiEvent.IsNoteOn(midiEvent))
                continue;

            var noteEvent = (NoteEvent)midiEvent;
            int key = noteEvent.NoteNumber - 24;
            int chainValue = key / 12;
            int id = notes.Alloc();
            // A pitch class that is not in the lane table gives lane 0.
            notes.rawData[id].lane = Mathf.Max(0, Array.IndexOf(laneNoteIds, key % 12));
            // Converts ticks to beats: tick 1500 at 1000 ticks per quarter note gives beat 1.5.
            notes.rawData[id].beat = (float)midiEvent.AbsoluteTime / midiFile.DeltaTicksPerQuarterNote;
            if (chainValue == 0)
            {
                int direction = Array.IndexOf(flickVelocities, noteEvent.Velocity);
                // Velocity 100, or any velocity not in the table, gives a plain tap with direction
                // 0.
                notes.rawData[id].isFlick = direction > 0;
                notes.rawData[id].flickDirection = Mathf.Max(0, direction);
                continue;
            }

            notes.rawData[id].isChain = true;
            // A note starts a new chain when its octave is the next one in the 1 to 7 cycle, or
            // when that octave has no chain yet; otherwise it extends that octave's chain. After
            // octave 7, 7 % 7 + 1 makes 1 the next expected octave.
            if (chainValue == nextChainValue || !chainEnds.ContainsKey(chainValue))
            {
                notes.rawData[id].rootChainNoteId = id;
                nextChainValue = chainValue % 7 + 1;
            }
            else
            {
                int previous = chainEnds[chainValue];
                notes.rawData[id].previousChainNoteId = previous;
                notes.rawData[id].rootChainNoteId = notes.rawData[previous].rootChainNoteId;
                notes.rawData[previous].nextChainNoteId = id;
            }
            chainEnds[chainValue] = id;
        }

        // The selection is cleared first, so no selected id refers to the collection being
        // replaced.
        NotesSelectionComposerComponent.instance.UnSelect();
        var levelNotes = LevelNotesComposerComponent.instance;
        levelNotes.CurrentState.notes = notes;
        levelNotes.CommitStateChange();

        var levelMeta = LevelMetaComposerComponent.instance;
        // bpm stays 0 when the file has no tempo event, which leaves the level's bpm as it was; an
        // unchanged value skips the commit.
        if (bpm > 0 && levelMeta.CurrentState.bpm != bpm)
        {
            levelMeta.CurrentState.bpm = bpm;
            levelMeta.CommitStateChange();
        }
    }

}
