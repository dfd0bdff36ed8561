using System.IO;

// The state of one composer component: what undo and redo restore and what a project saves.
public interface IComposerState
{
	int SerializeVersion { get; }
	void SerializeTo(BinaryWriter writer);
	void DeserializeFrom(BinaryReader reader, int version);
	object Clone();
}
