// Holds the ids of the selected notes, which the keys of ComposingInputController act on.
public class NotesSelectionComposerComponent : ComposerComponent<NotesSelectionComposerState>
{
	public static NotesSelectionComposerComponent instance;

	void Awake()
	{
		instance = this;
	}

	protected override void HandleSelfStateChanged(ComposingEvent parentEvent, NotesSelectionComposerState state)
	{
	}

	protected override void HandleOtherStateChanged(ComposingEvent parentEvent, IComposerState state)
	{
	}

	/// <summary>
	/// Commits only when something was selected, so clearing an empty selection adds no history
	/// step.
	/// </summary>
	public void UnSelect()
	{
		if (CurrentState.selectedNotes.Count == 0)
			return;
		CurrentState.selectedNotes.Clear();
		CommitStateChange();
	}

	public void SelectAll()
	{
		CurrentState.selectedNotes.Clear();
		// Walks every raw slot of the note collection and keeps only those that are valid and
		// active. It commits even when the selection ends up unchanged.
		foreach (var note in LevelNotesComposerComponent.instance.CurrentState.notes.rawData)
		{
			if (note.IsValidAndActive)
				CurrentState.selectedNotes.Add(note.id);
		}
		CommitStateChange();
	}

	// Selects the note, alone or added to the selection.
	public void SelectSingle(int id, bool additive, bool noCommit = false)
	{
		// A non-additive select clears the selection first. The Contains check keeps ids unique:
		// selecting id 5 twice additively leaves a single 5.
		if (!additive)
			CurrentState.selectedNotes.Clear();
		if (!CurrentState.selectedNotes.Contains(id))
			CurrentState.selectedNotes.Add(id);
		// With noCommit, the change lives only in CurrentState until a later commit records it.
		if (!noCommit)
			CommitStateChange();
	}

	/// <summary>
	/// Always commits, because it passes the default noCommit.
	/// </summary>
	public void SelectSingle(ref LevelNoteData noteData, bool additive)
	{
		SelectSingle(noteData.id, additive);
	}
}
