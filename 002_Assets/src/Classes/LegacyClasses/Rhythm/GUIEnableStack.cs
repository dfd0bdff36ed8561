using System.Collections.Generic;
using UnityEngine;

// Nests GUI.enabled: a Push of false disables the controls drawn until its Pop, which restores the previous state.
public class GUIEnableStack {
    Stack<bool> saved = new Stack<bool>();

    public void Push(bool enabled) {
        saved.Push(GUI.enabled);
        GUI.enabled = GUI.enabled && enabled;
    }

    public void Pop() {
        GUI.enabled = saved.Pop();
    }
}
