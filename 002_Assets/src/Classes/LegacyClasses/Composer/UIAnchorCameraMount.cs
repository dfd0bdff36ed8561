/*
 * On Awake, points the sibling UIAnchor at the camera on the object named cameraName, then removes
 * this component.
 */
using UnityEngine;

public class UIAnchorCameraMount : MonoBehaviour {
    public string cameraName;

    void Awake () {
        UIAnchor anchor = GetComponent<UIAnchor>();
        anchor.uiCamera = GameObject.Find(cameraName).GetComponent<Camera>();
        GameObject.Destroy (this);
    }
}
