using UnityEngine;

// A button of the message box.
public class MsgBoxItem : MonoBehaviour {
    public UILabel label;
}
