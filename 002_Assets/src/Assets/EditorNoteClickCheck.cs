/*
 * Uses Unity mouse callbacks on this object's collider to set or clear the hover flag on its
 * EditorNoteInfo. When the object is clicked, it raises the static noteClicked event with this
 * object.
 */
using UnityEngine;

public class EditorNoteClickCheck : MonoBehaviour {

	//Editor script to track while mouse is hovering the note
	public static event System.Action<GameObject> noteClicked;
	void OnMouseEnter()
	{
		EditorNoteInfo noteInfo = this.gameObject.GetComponent<EditorNoteInfo>();
		noteInfo.isMouseHovering = true;
	}

	void OnMouseExit()
	{
		EditorNoteInfo noteInfo = this.gameObject.GetComponent<EditorNoteInfo>();
		noteInfo.isMouseHovering = false;
	}

	void OnMouseDown()
	{
		EditorNoteInfo noteInfo = this.gameObject.GetComponent<EditorNoteInfo>();

		if (noteClicked != null) {
			noteClicked(this.gameObject);
		}
	}


}
