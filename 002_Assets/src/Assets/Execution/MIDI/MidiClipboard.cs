/*
 * Copies selected notes in the composer and pastes them at the playback position.
 * CopyFromSelection stores the selected note ids together with a clone of the whole note
 * collection, so later edits do not change what gets pasted. Paste must follow a copy and
 * otherwise does nothing. Paste shifts every copied note by one beat offset, so the earliest note
 * or chain head lands on the grid-snapped current beat. It cancels the whole paste if any shifted
 * head would land on an existing note; otherwise it rebuilds chains as linked lists in the live
 * collection, then commits and selects the new notes.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MidiClipboard
{
    /// <summary>
    /// These ids index selectionSource.rawData, not the live collection; both fields stay null
    /// until the first copy.
    /// </summary>
    static List<int> selection;
    static LevelNotesCollection selectionSource;

    public static void CopyFromSelection()
    {
        selection = new List<int>(NotesSelectionComposerComponent.instance.CurrentState.selectedNotes);
        // The clone keeps the copied ids meaningful for Paste even if the live notes are deleted
        // or moved afterwards.
        selectionSource = LevelNotesComposerComponent.instance.CurrentState.notes.Clone();
    }

    public static void Paste ()
    {
        if (selection == null || selectionSource == null)
            return;

        // A chain note counts by its head's beat, because the whole chain is pasted starting from
        // its head.
        float firstBeat = float.MaxValue;
        foreach (var id in selection)
        {
            int chainHeadId = id;
            if (selectionSource.rawData[id].isChain)
                chainHeadId = selectionSource.rawData[id].rootChainNoteId;

            firstBeat = Mathf.Min(selectionSource.rawData[chainHeadId].beat, firstBeat);
        }

        float bpm = LevelMetaComposerComponent.instance.CurrentState.bpm;
        float secondsPerBeat = 60 / bpm;
        float currentTime = ComposerVideoPlayer.instance.GetTime();

        // This gives the beat under the playhead. For example, at 120 bpm (0.5 s per beat), a time
        // of 3.2 s and an offset of 0.2 s give beat 6.
        float pasteBeat = (currentTime - NotesVisualizerComposerComponent.instance.CurrentState.startOffset) / secondsPerBeat;
        int scale = LayoutVisualizerComposerComponent.instance.CurrentState.scale;
        // Snaps to 1/scale of a beat using banker's rounding: with scale 4, beat 6.3 becomes 25.2,
        // which rounds to 25, giving 6.25.
        pasteBeat = (float)System.Math.Round(pasteBeat * scale, System.MidpointRounding.ToEven) / scale;

        float beatDelta = pasteBeat - firstBeat;

        // The selection is cleared before adding notes, so only the pasted notes end up selected.
        NotesSelectionComposerComponent.instance.UnSelect();

        var newSelection = new List<int>();

        // Verify that there are no overlapping notes
        var chainHeadNoteIds = new List<int>();
        foreach (var noteId in selection)
        {
            var chainHeadId = noteId;
            if (selectionSource.rawData[noteId].isChain)
                chainHeadId = selectionSource.rawData[noteId].rootChainNoteId;

            var lane = selectionSource.rawData[chainHeadId].lane;
            var beat = beatDelta + selectionSource.rawData[chainHeadId].beat;

            // Only the lane and shifted beat of each single note or chain head are checked. One
            // hit returns before any note has been added.
            if (LevelNotesComposerComponent.instance.CurrentState.notes.Search(lane, beat, out int noteIndex))
                return;
        }

        // Copy data
        foreach (var noteId in selection)
        {
            // Skips members of a chain that was already pasted through its head, so a chain with
            // several selected notes is pasted only once.
            if (selectionSource.rawData[noteId].isChain && chainHeadNoteIds.Contains(selectionSource.rawData[noteId].rootChainNoteId))
                continue;

            if (selectionSource.rawData[noteId].isChain)
            {
                var chainHeadId = selectionSource.rawData[noteId].rootChainNoteId;

                var chainHeadNoteId = LevelNotesComposerComponent.instance.AddNote(
                   selectionSource.rawData[chainHeadId].lane, beatDelta + selectionSource.rawData[chainHeadId].beat, 0, true, true);

                // The pasted head becomes its own root with no predecessor, which starts a new
                // chain that does not share ids with the source.
                LevelNotesComposerComponent.instance.CurrentState.notes.rawData[chainHeadNoteId].isChain = true;
                LevelNotesComposerComponent.instance.CurrentState.notes.rawData[chainHeadNoteId].rootChainNoteId = chainHeadNoteId;
                LevelNotesComposerComponent.instance.CurrentState.notes.rawData[chainHeadNoteId].previousChainNoteId = -1;

                newSelection.Add(chainHeadNoteId);

                var previousNoteId = chainHeadNoteId;
                var nextId = selectionSource.rawData[chainHeadId].nextChainNoteId;

                // Walks the source chain from the head's successor. Each copy is appended and
                // linked from the previous copy's next id, until the source's next id is -1.
                do
                {
                    var noteChainId = LevelNotesComposerComponent.instance.AddNote(
                        selectionSource.rawData[nextId].lane, beatDelta + selectionSource.rawData[nextId].beat, 0, true, true);
                    LevelNotesComposerComponent.instance.CurrentState.notes.rawData[noteChainId].isChain = true;
                    LevelNotesComposerComponent.instance.CurrentState.notes.rawData[noteChainId].rootChainNoteId = chainHeadNoteId;
                    LevelNotesComposerComponent.instance.CurrentState.notes.rawData[noteChainId].previousChainNoteId = previousNoteId;
                    LevelNotesComposerComponent.instance.CurrentState.notes.rawData[noteChainId].nextChainNoteId = -1;

                    LevelNotesComposerComponent.instance.CurrentState.notes.rawData[previousNoteId].nextChainNoteId = noteChainId;

                    newSelection.Add(noteChainId);

                    previousNoteId = noteChainId;
                    nextId = selectionSource.rawData[nextId].nextChainNoteId;
                } while (nextId != -1);

                // Recorded by source head id, which is what the rootChainNoteId check above
                // compares against.
                chainHeadNoteIds.Add(chainHeadId);
            }
            else
            {
                var newId = LevelNotesComposerComponent.instance.AddNote(
                    selectionSource.rawData[noteId].lane, beatDelta + selectionSource.rawData[noteId].beat, 0, true, false);

                // Single notes keep their flick state; chain notes are added without one.
                LevelNotesComposerComponent.instance.CurrentState.notes.rawData[newId].isFlick = selectionSource.rawData[noteId].isFlick;
                LevelNotesComposerComponent.instance.CurrentState.notes.rawData[newId].flickDirection = selectionSource.rawData[noteId].flickDirection;
                newSelection.Add(newId);
            }
        }
        // A single commit covers all added notes, and it happens before they are selected by their
        // new ids.
        LevelNotesComposerComponent.instance.CommitStateChange();

        // Select new notes
        foreach (var noteId in newSelection)
        {
            NotesSelectionComposerComponent.instance.SelectSingle(noteId, true, true);
        }
        NotesSelectionComposerComponent.instance.CommitStateChange();
    }
}
