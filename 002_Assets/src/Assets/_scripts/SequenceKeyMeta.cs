// A key of the sequence: a tap, a flick (value2 is its direction) or a point of a chain, with its lane in value1.
public struct SequenceKeyMeta
{
	public int id;
	public float beat;
	public float value1;
	public float value2;

	public bool isChained;
	public int rootId;
	public int parentId;
	public int childId;
	public int endId;
	public int indexInChain;
	public int chainKeysCount;
	public int setNoteGroupId;
	internal bool hidden;

	public SequenceKeyRuntime runtime;
	public SequenceChainRuntime chain;

	public bool IsRoot
	{
		get { return isChained && rootId == id; }
	}

	public bool IsFlick
	{
		get { return value2 != 0f; }
	}

	// A chain's points between its turns are drawn by the chain alone.
	public bool ShouldBeVisible
	{
		get { return !hidden; }
	}

	public bool IsLastKeyInSequence
	{
		get { return id == SequenceData.keyMetas.Length - 1; }
	}
}
