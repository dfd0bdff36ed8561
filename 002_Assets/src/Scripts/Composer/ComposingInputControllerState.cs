using System.IO;

// The input controller keeps nothing worth undoing or saving.
public class ComposingInputControllerState : IComposerState
{
	public int SerializeVersion
	{
		get { return 1; }
	}

	public void SerializeTo(BinaryWriter writer)
	{
	}

	public void DeserializeFrom(BinaryReader reader, int version)
	{
	}

	public object Clone()
	{
		return new ComposingInputControllerState();
	}
}
