using UnityEngine;

// A note drawn by NotesVisualizerComposerComponent; a click on it goes to the input controller.
public class NotesVisualizerNote : MonoBehaviour
{
	int noteId;

	public void Set(LevelNoteData note, bool selected, float laneWidth, float y)
	{
		noteId = note.id;
		transform.localPosition = new Vector3(laneWidth * (note.lane + 0.5f), y, 0f);
		transform.localScale = new Vector3(laneWidth * 0.8f, note.isChain ? 6f : 12f, 1f);
		var sprite = GetComponent<UISprite>();
		sprite.depth = 2;
		sprite.color = selected ? Color.red : note.isFlick ? Color.yellow : note.isChain ? Color.green : Color.white;
	}

	void OnClick()
	{
		ComposingInputController.SignalOnNoteClick(ref LevelNotesComposerComponent.instance.CurrentState.notes.rawData[noteId]);
	}
}
