/*
 * Stores a key id and the hover flag that EditorNoteClickCheck sets.
 */
using UnityEngine;

public class EditorNoteInfo : MonoBehaviour {

	public int keyId;
	public bool isMouseHovering;

}
