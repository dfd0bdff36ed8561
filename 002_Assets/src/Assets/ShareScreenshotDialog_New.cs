using UnityEngine;

// The Unity UI screenshot share dialog made by GlobalManager.CreateShareScreenshot_New; its content is the prefab's.
public class ShareScreenshotDialog_New : MonoBehaviour {
}
