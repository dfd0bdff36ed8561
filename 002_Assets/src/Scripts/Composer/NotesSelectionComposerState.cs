/*
 * Stores the selected note ids as a count followed by each id, and reads them back into a cleared
 * list. Being stackable, successive selection commits can merge into one undo step.
 */
using System.Collections.Generic;
using System.IO;

public class NotesSelectionComposerState : IComposerState, IStackableComposerState
{
	public List<int> selectedNotes = new List<int>();

	public int SerializeVersion
	{
		get { return 1; }
	}

	public void SerializeTo(BinaryWriter writer)
	{
		writer.Write(selectedNotes.Count);
		foreach (var id in selectedNotes)
			writer.Write(id);
	}

	public void DeserializeFrom(BinaryReader reader, int version)
	{
		selectedNotes.Clear();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; ++i)
			selectedNotes.Add(reader.ReadInt32());
	}

	public object Clone()
	{
		return new NotesSelectionComposerState { selectedNotes = new List<int>(selectedNotes) };
	}
}
