// Holds the notes of the variant being edited.
public class LevelNotesComposerComponent : ComposerComponent<LevelNotesComposerState>
{
	public static LevelNotesComposerComponent instance;

	void Awake()
	{
		instance = this;
	}

	protected override void HandleSelfStateChanged(ComposingEvent parentEvent, LevelNotesComposerState state)
	{
	}

	protected override void HandleOtherStateChanged(ComposingEvent parentEvent, IComposerState state)
	{
	}

	// Adds a note where there is none (else returns -1); a size above 0 makes it a hold of that many beats.
	public int AddNote(int lane, float beat, float size = 0, bool noCommit = false, bool isChain = false)
	{
		var notes = CurrentState.notes;
		if (notes.Search(lane, beat, out _))
			return -1;

		int id = notes.Alloc();
		notes.rawData[id].lane = lane;
		notes.rawData[id].beat = beat;
		notes.rawData[id].isChain = isChain;
		if (size > 0)
		{
			int end = notes.Alloc();
			notes.rawData[end].lane = lane;
			notes.rawData[end].beat = beat + size;
			notes.rawData[end].isChain = true;
			notes.rawData[end].previousChainNoteId = id;
			notes.rawData[end].rootChainNoteId = id;
			notes.rawData[id].isChain = true;
			notes.rawData[id].rootChainNoteId = id;
			notes.rawData[id].nextChainNoteId = end;
		}

		if (!noCommit)
			CommitStateChange();
		return id;
	}
}
