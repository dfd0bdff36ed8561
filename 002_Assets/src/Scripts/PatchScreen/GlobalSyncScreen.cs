using UnityEngine;
using UnityEngine.SceneManagement;

// The start's screen when patching is off: syncs with the server, then opens the home screen.
public class GlobalSyncScreen : MonoBehaviour
{
	void Start()
	{
		gameObject.AddComponent<GlobalSync>().Sync(() => SceneManager.LoadScene(typeof(HomeScreen).Name));
	}
}
