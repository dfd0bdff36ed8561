/*
 * Wraps the edited notes for the undo history and project saves. Clone copies the collection, and
 * loading replaces it whatever the version.
 */
using System.IO;

public class LevelNotesComposerState : IComposerState
{
	public LevelNotesCollection notes = new LevelNotesCollection();

	public int SerializeVersion
	{
		get { return 1; }
	}

	public void SerializeTo(BinaryWriter writer)
	{
		notes.SerializeTo(writer);
	}

	public void DeserializeFrom(BinaryReader reader, int version)
	{
		notes = LevelNotesCollection.DeserializeFrom(reader);
	}

	public object Clone()
	{
		return new LevelNotesComposerState { notes = notes.Clone() };
	}
}
