using UnityEngine;

// The scene of that name; overrideBackScreen names the scene it was opened from.
public class SerialScreen : MonoBehaviour
{
	public static string overrideBackScreen;
}
