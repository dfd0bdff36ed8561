using UnityEngine;

// The event screen made (once at a time) by GlobalManager.CreateEventScreen; its content is the prefab's.
public class EventScreen : MonoBehaviour {
}
