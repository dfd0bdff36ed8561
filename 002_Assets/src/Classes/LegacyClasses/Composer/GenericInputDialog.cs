/*
 * Opens a text-entry dialog from a prefab and reports the outcome once through a callback: the
 * typed text on OK, or null on cancel. Closing runs the callback and then destroys the dialog's
 * object.
 */
using UnityEngine;
using System;

public class GenericInputDialog : MonoBehaviour {
    public UIInput input;
    
    private Action<string> callback;

    public static void Show (string existingValue, Action<string> callback) {
        GameObject prefab = MidiComposer.instance.SearchPrefab<GenericInputDialog>();
        if (prefab != null) {
            GameObject obj = (GameObject)GameObject.Instantiate (prefab);
            GenericInputDialog dialog = obj.GetComponent<GenericInputDialog>();
            dialog.callback = callback;
            // A null existing value shows as an empty field.
            dialog.input.text = existingValue ?? String.Empty;
        }
        else {
            // Without a prefab the callback fires at once with null, which looks the same to the
            // caller as a cancel.
            callback (null);
        }
    }

    void OkClick () {
        Close(input.text);
    }

    void CancelClick () {
        Close (null);
    }

    void Close (string result) {
        callback(result);
        GameObject.Destroy (gameObject);
    }
}
