// A chain's state while it is on screen (kept on its root key).
public struct SequenceChainRuntime
{
	public int gameObjIndex;
	public float comboBeatRange;
	public int totalCombo;
	public int comboCount;
	public int hitCount;
	public bool isShort;
	public bool isStraight;
	public bool isCompleted;
	public bool isMiss;
	public bool forceOn;
	public bool dragging;
	public bool hitall;
	public EvalJudge firstHitJudge;
	public int fingerId;
}
