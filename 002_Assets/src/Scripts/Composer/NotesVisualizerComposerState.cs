using System.IO;

// The view of the notes: the first visible beat, and where beat 0 falls in the song (seconds).
public class NotesVisualizerComposerState : IComposerState, IStackableComposerState
{
	public float scroll;
	public float startOffset;

	public int SerializeVersion
	{
		get { return 1; }
	}

	public void SerializeTo(BinaryWriter writer)
	{
		writer.Write(scroll);
		writer.Write(startOffset);
	}

	public void DeserializeFrom(BinaryReader reader, int version)
	{
		scroll = reader.ReadSingle();
		startOffset = reader.ReadSingle();
	}

	public object Clone()
	{
		return new NotesVisualizerComposerState { scroll = scroll, startOffset = startOffset };
	}
}
