using UnityEngine;

// The scene of that name.
public class QuitScene : MonoBehaviour
{
}
