using UnityEngine;

// The icon of a play mode.
public class ModeIcon : MonoBehaviour
{
}
