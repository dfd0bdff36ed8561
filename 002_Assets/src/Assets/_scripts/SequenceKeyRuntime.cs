using UnityEngine;

// A key's state while it is on screen.
public struct SequenceKeyRuntime
{
	public int gameObjIndex;
	public int setNoteGameObjIndex;
	public bool isHit;
	public bool isMiss;
	public float beatAway;
	public float timeAway;
	public bool flicking;
	public int flickingFingerId;
	public float flickElapsedTime;
	public float flickStartTime;
	public Vector2 flickStartPos;
}
