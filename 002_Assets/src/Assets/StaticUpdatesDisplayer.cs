using UnityEngine;

// The news display made by GlobalManager.CreateStaticUpdateDisplay; its content is the prefab's.
public class StaticUpdatesDisplayer : MonoBehaviour {
}
