/*
 * Holds static editor globals; IsInLevelEditor is fixed at false, and the other two members are
 * plain settable values.
 */
using UnityEngine;

public static class LevelEditorGlobal {
    public static bool IsInLevelEditor {
        get {
            return false;
        }
    }

    public static bool flipLoadTemp = false;

    public static string PreviewSkinLevelId {
        get;
        set;
    }
}
