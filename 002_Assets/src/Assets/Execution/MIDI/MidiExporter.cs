/*
 * Writes the composer's notes as MIDI files, one per non-empty variant. Export only records the
 * target folder and callback on MidiComposer's static fields; ExportNow does the writing.
 * ExportNow clears the export subfolder, then calls DoExport for each variant. DoExport builds a
 * single-track event list at 1000 ticks per beat with a tempo event. Each single note becomes a
 * short note whose pitch depends on its lane and whose velocity depends on its flick direction,
 * and each chain becomes octave-shifted notes. The file is then saved.
 */
using NAudio.Midi;
using Meldania.Engine;
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// MidiExporter contains all logic to export an Midi-file.
/// </summary>
public class MidiExporter
{
    private static void Sort(LevelNoteData[] notes)
    {
        Array.Sort(notes, Sorter);
    }

    private static int Sorter(LevelNoteData a, LevelNoteData b)
    {
        // Orders notes by beat using their difference, scaled by 100 and truncated: beats 1.5 and
        // 1.0 give 50, while beats less than 0.01 apart give 0 and compare as equal.
        return (int)((a.beat - b.beat) * 100);
    }

    public static void Export(string folderPath, Action callback = null)
    {
        MidiComposer.folderPathToExport = folderPath;
        MidiComposer.folderPathToExportCallback = callback;
    }

    public static void ExportNow(string folderPath)
    {
        // Earlier exports are removed, so files from variants that are now empty do not remain.
        Meldania.Engine.FileIOHelper.DeleteDirectory(Path.Combine(folderPath, "export"));
        FileIOHelper.EnsureDirectory(Path.Combine(folderPath, "export/"));

        LevelVariantComposerComponent.instance.CacheActiveVariant();
        var variants = LevelVariantComposerComponent.instance.CurrentState.variants;

        var bpm = UnityEngine.Object.FindObjectOfType<LevelMetaComposerComponent>().CurrentState.bpm;

        foreach (var variantValue in variants)
        {
            // Don't export empty variants
            if (variantValue.Value.ActiveCount <= 0)
                continue;

            // Keys are read as a lane count and a difficulty index joined by '_'. For example,
            // "4_1" gives "4key" and the name of Difficulty value 2.
            var variantSplit = variantValue.Key.Split('_');

            var lane = variantSplit[0] + "key";
            var diff = GameModeKeys.GetDifficultyName((Difficulty)(int.Parse(variantSplit[1]) + 1));

            var projectName = new DirectoryInfo(folderPath).Name;
            // Only the first 10 characters of the folder name go into the file name, e.g.
            // export/MyProject1_4key_<difficulty>.midi.
            if (projectName.Length > 10)
                projectName = projectName.Substring(0, 10);

            var exportPath = "export/" + projectName + "_" + lane + "_" + diff + ".midi";

            DoExport(variantValue.Value.rawData, bpm, Path.Combine(folderPath, exportPath));
        }
    }

    public static void DoExport (LevelNoteData[] notes, float bpm, string filePath)
    {
        // A copy is sorted, so notes keeps its order. The lookups below index notes by id, which
        // requires each note's id to equal its index in that array.
        var sortedNotes = new LevelNoteData[notes.Length];
        Array.Copy(notes, sortedNotes, notes.Length);
        Sort(sortedNotes);

        // MIDI type 0 with 1000 ticks per quarter note, so beat b sits at tick b*1000.
        MidiEventCollection events = new MidiEventCollection(0, 1000);
        events.AddEvent(new TextEvent("MeldaniaMidi", MetaEventType.TextEvent, 0), 0);
        // Tempo is derived from bpm: 120 bpm gives 500000 microseconds per quarter note.
        events.AddEvent(new TempoEvent(CalculateMicrosecondsPerQuaterNote(bpm), 0), 0);
        var chainValue = 0;

        for (int i = 0; i < sortedNotes.Length; i++)
        {
            // Ignore invalid notes and notes inactive
            // Chain segments are all handled trough head processing
            if (!sortedNotes[i].IsValidAndActive)
                continue;

            if (!sortedNotes[i].isChain)
            {
                // Single note: a note-on at 24 plus the lane's key with the flick velocity, and a
                // note-off 300 ticks (0.3 beat) later. Lane 3 gives note 29.
                var noteId = sortedNotes[i].id;
                var beat = (long)(notes[noteId].beat * 1000);

                var noteEvent = new NoteEvent(beat, 1, MidiCommandCode.NoteOn, 24 + GetNoteId(notes[noteId].lane), GetVelocity(notes[noteId].flickDirection));
                var noteOffEvent = new NoteEvent(beat + 300, 1, MidiCommandCode.NoteOff, 24 + GetNoteId(notes[noteId].lane), 100);

                events.AddEvent(noteEvent, 0);
                events.AddEvent(noteOffEvent, 0);
            } else if (sortedNotes[i].isChainRoot)
            {
                var noteId = sortedNotes[i].id;
                // Each chain takes the next value from 1 to 7, wrapping after 7. It sounds that
                // many octaves above single notes, which keeps neighbouring chains apart by pitch.
                chainValue = chainValue + 1;
                if (chainValue == 8)
                    chainValue = 1;
                LevelNoteData? chainHead = notes[noteId];
                do
                {
                    var chainNoteId = chainHead.Value.id;
                    var beat = (long)(notes[chainNoteId].beat * 1000);
                    
                    var nextNoteId = notes[chainNoteId].next != null ? notes[chainNoteId].next.Value.id : -1;

                    // A segment lasts until the next segment when both share a lane, and 300 ticks
                    // otherwise. A segment at beat 2 followed on the same lane at beat 3.5 lasts
                    // 1500 ticks.
                    var chainLength = notes[chainNoteId].next != null && notes[nextNoteId].lane == notes[chainNoteId].lane ? ((long)(notes[nextNoteId].beat * 1000) - beat) : 300;

                    // Chain segments use a fixed velocity of 100 and carry no flick direction.
                    var noteEvent = new NoteEvent(beat, 1, MidiCommandCode.NoteOn, 24 + GetNoteId(notes[chainNoteId].lane) + (chainValue*12), 100);
                    var noteOffEvent = new NoteEvent(beat + chainLength, 1, MidiCommandCode.NoteOff, 24 + GetNoteId(notes[chainNoteId].lane) + (chainValue * 12), 100);

                    events.AddEvent(noteEvent, 0);
                    events.AddEvent(noteOffEvent, 0);

                    chainHead = chainHead.Value.next;

                } while (chainHead != null);
            }
        }

        MidiFile.Export(filePath, events);
    }

    private static int GetNoteId(int lane)
    {
        // Lanes 0 to 6 map to the seven white keys of an octave starting at C; any other lane
        // falls back to 0.
        switch (lane)
        {
            case 0:
                return 0;
            case 1:
                return 2;
            case 2:
                return 4;
            case 3:
                return 5;
            case 4:
                return 7;
            case 5:
                return 9;
            case 6:
                return 11;

            default:
                return 0;
        }
    }

    private static int GetVelocity (int flickDirection)
    {
        // Directions 1 to 5 lower the velocity from 90 to 10 in steps of 20. Direction 0 and
        // unknown directions give 100.
        switch (flickDirection)
        {
            case 0:
                return 100;
            case 5:
                return 10;
            case 4:
                return 30;
            case 3:
                return 50;
            case 2:
                return 70;
            case 1:
                return 90;
            default:
                return 100;
        }
    }
    
    private static int CalculateMicrosecondsPerQuaterNote(float bpm)
    {
        return (int)(60000000f / bpm);
    }
}
