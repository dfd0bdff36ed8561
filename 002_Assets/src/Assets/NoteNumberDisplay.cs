/*
 * Labels each visible note on screen with its key index, skipping chained notes that aren't a
 * chain's root. The set group id is appended when it isn't zero. Each label is placed by
 * projecting the pooled note object through the assigned camera.
 */
using UnityEngine;

public class NoteNumberDisplay : MonoBehaviour {

    public LineGameVis gameVis;

    public Camera camera; 

    void OnGUI() {
        var keyCount = gameVis.seqManager.visibleKeys.Count;
        for (int i = 0; i < keyCount; i++) {
            var key = gameVis.seqManager.visibleKeys[i];
            if (SequenceData.keyMetas[key].isChained && !SequenceData.keyMetas[key].IsRoot) {
                continue;
            }
            var gobIndex = SequenceData.keyMetas[key].runtime.gameObjIndex;
            var note = gameVis.notesPool.GetKey(gobIndex);
            var text = key.ToString();
            if (SequenceData.keyMetas[key].setNoteGroupId != 0) {
                text += " (set " + SequenceData.keyMetas[key].setNoteGroupId + ")";
            }
            Display(note.gameObject, text);
        }
    }

    private void Display(GameObject gob, string text) {
        Vector3 screenPos = camera.WorldToScreenPoint(gob.transform.position);

        GUIStyle centeredGUIStyle = new GUIStyle("label");
        centeredGUIStyle.alignment = TextAnchor.MiddleCenter;
        // GUI y runs down from the top while screen y runs up, so Screen.height minus y flips it;
        // subtracting 50 centres the 100-wide rect.
        GUI.Label(new Rect(screenPos.x - 50, Screen.height - screenPos.y, 100, 20), text, centeredGUIStyle);
    }
}
