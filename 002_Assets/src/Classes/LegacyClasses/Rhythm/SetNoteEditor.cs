/*
 * Draws an IMGUI window for editing a flat list of key ids in pairs, where each pair is the start
 * and end of one numbered group, and pushes edits into the running game. A "..." button pauses the
 * timer and arms a pick; the next note clicked while paused arrives through the static noteClicked
 * event, and HandlenoteClicked stores it as that bound. Editing an existing pair, deleting one or
 * adding one calls ApplyToRuntime, which sorts the list, hands a copy to SetNote and flags a
 * sequence reset for the next LateUpdate. Start subscribes to the event and OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetNoteEditor : MonoBehaviour {
    public Demo_BackButton menu;
    public LineGameVis lineGameVis;
    public Demo_AudioTimeline audioTimeline;

    /// <summary>
    /// Snapshot that HasChanged compares against editList; while it is null, HasChanged is false.
    /// </summary>
    List<int> originalList;
    string original;

    /// <summary>
    /// Working list: indices 2n and 2n+1 hold the start and end of group n+1.
    /// </summary>
    List<int> editList;

    public Gameplay_Timer timer;

    // note changed state
    bool editing = false;
    /// <summary>
    /// Group number (1-based) and bound (0 start, 1 end) that the armed pick will overwrite.
    /// </summary>
    int editingSetNoteGroupId = -1;
    int editingSetNoteRangeId = -1;

    /// <summary>
    /// Set when the armed pick targets the new pair in newVal1/newVal2 rather than an existing
    /// group.
    /// </summary>
    bool newing = false;
    int newingSetNoteRangeId = -1;
    int? newVal1;
    int? newVal2;

    bool saving = false;

    /// <summary>
    /// Set by ApplyToRuntime so that the sequence reset runs once in LateUpdate, however many edits
    /// happen in a frame.
    /// </summary>
    bool needReset = false;

    Rect windowRect = new Rect(200, 200, 300, 400);
    GUIEnableStack stack = new GUIEnableStack();

    /// <summary>
    /// Lists of different length count as changed without scanning; otherwise entries are compared
    /// one by one.
    /// </summary>
    bool HasChanged {
        get {
            if (originalList == null) {
                return false;
            }
            if (originalList.Count != editList.Count) {
                return true;
            }
            for (int i = 0; i < originalList.Count; i ++) {
                if (originalList[i] != editList[i]) {
                    return true;
                }
            }
            return false;
        }
    }

    void Start () {
        EditorNoteClickCheck.noteClicked += HandlenoteClicked;
    }

    void LateUpdate () {
        if (needReset) {
            lineGameVis.seqManager.Reset ();
            needReset = false;
        }
    }

    void OnDestroy () {
        EditorNoteClickCheck.noteClicked -= HandlenoteClicked;
    }

    /// <summary>
    /// Pulls the start down to the end when the end lies below it, e.g. start 8 and end 5 become
    /// 5..5.
    /// </summary>
    void TrimLower (ref int num1, ref int num2) {
        if (num2 < num1) {
            num1 = num2;
        }
    }

    /// <summary>
    /// Raises the end to the start when the start lies above it, e.g. start 12 and end 10 become
    /// 12..12.
    /// </summary>
    void TrimUpper (ref int num1, ref int num2) {
        if (num1 > num2) {
            num2 = num1;
        }
    }

    /// <summary>
    /// Succeeds only when both new bounds are set and end &gt;= start; otherwise it outputs zeros
    /// and returns false.
    /// </summary>
    bool GetValidNewing (out int num1, out int num2) {
        if (newVal1 != null && newVal2 != null && newVal2.Value >= newVal1.Value) {
            num1 = newVal1.Value;
            num2 = newVal2.Value;
            return true;
        }
        else {
            num1 = 0;
            num2 = 0;
            return false;
        }
    }

    /// <summary>
    /// Ignored unless the timer is paused and a pick is armed. Picking a start runs TrimUpper and
    /// picking an end runs TrimLower, so the bound just chosen wins and the other one moves to
    /// match it.
    /// </summary>
    void HandlenoteClicked (GameObject obj) {
        if (timer.isPausing && editing) {
            EditorNoteInfo info = obj.GetComponent<EditorNoteInfo>();
            if (newing) {
                if (newingSetNoteRangeId == 0) {
                    newVal1 = info.keyId;
                }
                else if (newingSetNoteRangeId == 1) {
                    newVal2 = info.keyId;
                }

                // Order is enforced only once both new bounds exist; a single pick is stored as it
                // is.
                if (newVal1 != null && newVal2 != null) {
                    int num1 = newVal1.Value;
                    int num2 = newVal2.Value;

                    if (newingSetNoteRangeId == 0) {
                        TrimUpper (ref num1, ref num2);
                    }
                    else if (newingSetNoteRangeId == 1) {
                        TrimLower (ref num1, ref num2);
                    }
                    
                    newVal1 = num1;
                    newVal2 = num2;
                }

                newing = false;
            }
            else {
                // Group 3 maps to indices 4 and 5; the bound that is not being picked keeps its
                // current value.
                int i = (editingSetNoteGroupId - 1) * 2;
                int j = editingSetNoteRangeId == 0 ? info.keyId : editList[i];
                int k = editingSetNoteRangeId == 1 ? info.keyId : editList[i + 1];

                if (editingSetNoteRangeId == 0) {
                    TrimUpper (ref j, ref k);
                }
                else if (editingSetNoteRangeId == 1) {
                    TrimLower (ref j, ref k);
                }
                
                editList[i] = j;
                editList[i + 1] = k;

                // Edits to an existing pair apply at once, while a new pair waits for the +
                // button.
                ApplyToRuntime ();
            }
            // Every handled click ends the pick, so each "..." press sets one note.
            editing = false;
        }
    }

    void ApplyToRuntime () {
        // When TheGame.IsThapsterMode is false, edits stay in editList only.
        if (!TheGame.IsThapsterMode) {
            return;
        }

        SetNoteHelper.Sort (editList);
        // SetNote receives a separate list, so later edits here don't change what it holds.
        SetNote.Apply (new List<int> (editList)); // clone
        needReset = true;
    }

    void OnGUI () {
        if (editList == null) {
            return;
        }

        // Drawn only while the menu's set-note tool is on; each time the tool is switched on, the
        // window moves back to 20,20.
        if (menu.isSetNotetoolOn) {
            if (!toolOnLastFrame) {
                windowRect.x = 20;
                windowRect.y = 20;
            }
            windowRect = GUI.Window (0, windowRect, DoMyWindow, "Set Notes");
        }

        toolOnLastFrame = menu.isSetNotetoolOn;
    }

    /// <summary>
    /// Tool state from the previous OnGUI, used to detect the switch from off to on.
    /// </summary>
    bool toolOnLastFrame;

    void DoMyWindow (int windowID) {
        // This outer Push pairs with the last Pop of the method, and every inner Push has its own
        // Pop, so the stack is balanced after each call.
        stack.Push (!saving);

        for (int i = 0; i < editList.Count; i += 2) {
            int groupId = i / 2 + 1;
            
            GUILayout.BeginHorizontal ();
            
            if (GUILayout.Button (groupId.ToString(), GUILayout.Width (30))) {
                // Seeks the audio to the group's start key: its beat times SequenceData.period,
                // minus the timing correction.
                float time = SequenceData.keyMetas[editList[i]].beat * SequenceData.period - TheGame.TimingCorrection;
                audioTimeline.SetAudioTime (time);
            }

            // The condition holds when nothing is armed or when this exact bound is armed;
            // pressing its "..." again while armed cancels the pick.
            stack.Push (!editing || editing && editingSetNoteGroupId == groupId && editingSetNoteRangeId == 0);
            GUILayout.TextField (editList[i].ToString (), GUILayout.Width (50));
            if (GUILayout.Button ("...", GUILayout.Width (30))) {
                if (editing) {
                    editing = false;
                }
                else {
                    timer.Pause ();
                    editing = true;
                    editingSetNoteGroupId = groupId;
                    editingSetNoteRangeId = 0;
                }
            }
            stack.Pop ();

            stack.Push (!editing || editing && editingSetNoteGroupId == groupId && editingSetNoteRangeId == 1);
            GUILayout.TextField (editList[i + 1].ToString (), GUILayout.Width (50));
            if (GUILayout.Button ("...", GUILayout.Width (30))) {
                if (editing) {
                    editing = false;
                }
                else {
                    timer.Pause ();
                    editing = true;
                    editingSetNoteGroupId = groupId;
                    editingSetNoteRangeId = 1;
                }
            }
            stack.Pop ();

            stack.Push (!editing);
            GUILayout.Space (20);
            if (GUILayout.Button ("x", GUILayout.Width (30))) {
                // Removes the group's two entries and applies the change at once.
                editList.RemoveRange (i, 2);
                ApplyToRuntime ();
            }
            stack.Pop ();

            GUILayout.EndHorizontal ();
        }

        // The new-pair row appears only while the list has fewer than 20 entries, i.e. fewer than
        // 10 groups.
        if (editList.Count < 20) {
            GUILayout.BeginHorizontal ();

            GUILayout.Label ("*", GUILayout.Width (30));

            // Same arming scheme as the rows above, but with newing set, so HandlenoteClicked
            // fills newVal1 or newVal2 instead of editList.
            stack.Push (!editing || editing && newing && newingSetNoteRangeId == 0);
            string newVal1Text = newVal1 != null ? newVal1.ToString() : string.Empty;
            GUILayout.TextField (newVal1Text, GUILayout.Width (50));
            if (GUILayout.Button ("...", GUILayout.Width (30))) {
                if (editing) {
                    editing = false;
                    newing = false;
                }
                else {
                    timer.Pause ();
                    editing = true;
                    newing = true;
                    newingSetNoteRangeId = 0;
                }
            }
            stack.Pop ();
            
            stack.Push (!editing || editing && newing && newingSetNoteRangeId == 1);
            string newVal2Text = newVal2 != null ? newVal2.ToString() : string.Empty;
            GUILayout.TextField (newVal2Text, GUILayout.Width (50));
            if (GUILayout.Button ("...", GUILayout.Width (30))) {
                if (editing) {
                    editing = false;
                    newing = false;
                }
                else {
                    timer.Pause ();
                    editing = true;
                    newing = true;
                    newingSetNoteRangeId = 1;
                }
            }
            stack.Pop ();

            stack.Push(!editing);
            {
                int num1, num2;
                // The + button appears only for a complete, ordered new pair.
                if (GetValidNewing (out num1, out num2)) {
                    GUILayout.Space (20);
                    if (GUILayout.Button ("+", GUILayout.Width (30))) {
                        // The pair is checked on a copy of editList with the pair appended; if
                        // SetNoteHelper rejects it, nothing changes and the picked values stay.
                        if (SetNoteHelper.IsValid (new List<int>(editList){ newVal1.Value, newVal2.Value })) {
                            editList.Add (newVal1.Value);
                            editList.Add (newVal2.Value);

                            // Cleared so that the next new pair starts blank.
                            newVal1 = null;
                            newVal2 = null;

                            ApplyToRuntime ();
                        }
                    }
                }
                stack.Pop();
            }

            GUILayout.EndHorizontal ();
        }

        // Save's condition needs no armed pick, no save in progress and a difference from
        // originalList.
        stack.Push (!editing && !saving && HasChanged);
        GUILayout.Space (20);
        string saveText = saving ? "Saving..." : "Save";
        // Validity is checked only when the button is clicked; an invalid list leaves saving
        // false.
        if (GUILayout.Button (saveText) && SetNoteHelper.IsValid (editList)) {
            saving = true;
        }
        stack.Pop();
        stack.Pop();

        // The drag rectangle covers the whole window.
        GUI.DragWindow (new Rect (0, 0, 10000, 10000));
    }
}
