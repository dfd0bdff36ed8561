using UnityEngine;

// The Facebook share dialog made by GlobalManager.CreateFacebookShareDialog; its content is the prefab's.
public class UIFacebookShare : MonoBehaviour {
}
