using UnityEngine;

// A note of the composer, held in a LevelNotesCollection at rawData[id]. A chain (hold) is a root note linked
// to its segments by ids (-1 for none); a copy of a note reads and writes its links through the collection.
public struct LevelNoteData
{
    public int id;
    public int lane;
    public float beat;
    public bool isChain;
    public bool isFlick;
    public int flickDirection;
    public int nextChainNoteId;
    public int previousChainNoteId;
    public int rootChainNoteId;
    public bool active;
    internal LevelNotesCollection owner;

    public bool IsValidAndActive { get { return owner != null && active; } }

    public bool isChainRoot { get { return isChain && rootChainNoteId == id; } }

    public bool isSingleSegmentRootChain { get { return isChainRoot && next.HasValue && !next.Value.next.HasValue; } }

    public LevelNoteData? next { get { return Get(nextChainNoteId); } }

    public LevelNoteData? previous { get { return Get(previousChainNoteId); } }

    public LevelNoteData? root { get { return isChain ? Get(rootChainNoteId) : null; } }

    // The last segment of the chain this note is in.
    public LevelNoteData? end
    {
        get
        {
            if (!isChain)
                return null;
            LevelNoteData note = owner.rawData[id];
            while (note.next.HasValue)
                note = note.next.Value;
            return note;
        }
    }

    LevelNoteData? Get(int noteId)
    {
        if (noteId < 0)
            return null;
        return owner.rawData[noteId];
    }

    public void Free()
    {
        owner.rawData[id] = new LevelNoteData { id = id, owner = owner, nextChainNoteId = -1, previousChainNoteId = -1, rootChainNoteId = -1 };
    }

    // A chain root drops its segments; every note loses its flick.
    public void ConvertToTap()
    {
        if (isChainRoot)
        {
            for (var segment = next; segment.HasValue; segment = segment.Value.next)
                segment.Value.Free();
            owner.rawData[id].isChain = false;
            owner.rawData[id].nextChainNoteId = -1;
            owner.rawData[id].rootChainNoteId = -1;
        }
        owner.rawData[id].isFlick = false;
        owner.rawData[id].flickDirection = 0;
    }

    // A chain note cannot flick.
    public void ConvertToFlick(int direction)
    {
        if (isChain)
            return;
        owner.rawData[id].isFlick = true;
        owner.rawData[id].flickDirection = direction;
    }

    public void MoveLeft()
    {
        owner.rawData[id].lane = Mathf.Max(0, lane - 1);
    }

    public void MoveRight()
    {
        owner.rawData[id].lane = Mathf.Min(LevelMetaComposerComponent.instance.CurrentState.lanes - 1, lane + 1);
    }

    // Up is later: one step of the layout's grid.
    public void MoveUp()
    {
        owner.rawData[id].beat = beat + 1f / LayoutVisualizerComposerComponent.instance.CurrentState.scale;
    }

    public void MoveDown()
    {
        owner.rawData[id].beat = Mathf.Max(0f, beat - 1f / LayoutVisualizerComposerComponent.instance.CurrentState.scale);
    }
}
