using UnityEngine;

// The scene of that name; overrideBackScreen names the scene it was opened from.
public class CalibrateScreen : MonoBehaviour
{
	public static string overrideBackScreen;
}
