/*
 * Every state change, whether its own or another component's, only sets dirty, and LateUpdate then
 * redraws at most once a frame. Redraw reads the layout, the selection and the notes from the
 * other components' current states. It reuses a pool of note objects, growing the pool as needed
 * and hiding the surplus.
 */
using System.Collections.Generic;
using UnityEngine;

// Draws the visible notes over the layout's lanes and beats; a click on a drawn note selects it.
public class NotesVisualizerComposerComponent : ComposerComponent<NotesVisualizerComposerState>
{
	public static NotesVisualizerComposerComponent instance;

	GameObject notesRoot;
	List<NotesVisualizerNote> drawn = new List<NotesVisualizerNote>();
	bool dirty;

	void Awake()
	{
		instance = this;
	}

	protected override void InitializeComposerComponent()
	{
		notesRoot = new GameObject("Notes");
		notesRoot.transform.SetParent(transform);
	}

	protected override void HandleSelfStateChanged(ComposingEvent parentEvent, NotesVisualizerComposerState state)
	{
		dirty = true;
	}

	protected override void HandleOtherStateChanged(ComposingEvent parentEvent, IComposerState state)
	{
		dirty = true;
	}

	void LateUpdate()
	{
		if (dirty)
		{
			dirty = false;
			Redraw();
		}
	}

	void Redraw()
	{
		var layout = LayoutVisualizerComposerComponent.instance.CurrentState;
		var selection = NotesSelectionComposerComponent.instance.CurrentState.selectedNotes;
		// The visible window spans 720 layout units. For example, beatSpace 60 with scroll 10
		// shows beats 10 to 22.
		float lastBeat = CurrentState.scroll + 720f / layout.beatSpace;
		int count = 0;
		foreach (var note in LevelNotesComposerComponent.instance.CurrentState.notes.rawData)
		{
			if (!note.IsValidAndActive || note.beat < CurrentState.scroll || note.beat > lastBeat)
				continue;
			if (count == drawn.Count)
			{
				// A new note object is created only when every pooled one is already in use;
				// pooled objects are never destroyed.
				var go = new GameObject("Note", typeof(UISprite), typeof(BoxCollider), typeof(NotesVisualizerNote));
				go.transform.SetParent(notesRoot.transform);
				drawn.Add(go.GetComponent<NotesVisualizerNote>());
			}
			// y is the note's distance from the first visible beat, scaled by beatSpace.
			drawn[count++].Set(note, selection.Contains(note.id), layout.laneWidth, (note.beat - CurrentState.scroll) * layout.beatSpace);
		}
		// Entries past count are hidden rather than destroyed, so the next redraw can reuse them.
		for (int i = 0; i < drawn.Count; ++i)
			drawn[i].gameObject.SetActive(i < count);
	}
}
