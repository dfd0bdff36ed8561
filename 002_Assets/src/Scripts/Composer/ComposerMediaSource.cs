using UnityEngine;

// The composer scene's source of the song media; the input controller looks it up.
public class ComposerMediaSource : MonoBehaviour
{
}
