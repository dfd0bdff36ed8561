// Stand-in for the Unity engine's SceneManager: a scene is a GameObject holding the MonoBehaviour named after it.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return Player.ActiveScene;
		}

		public static void LoadScene(string sceneName)
		{
			Player.RequestScene(sceneName, null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			Player.RequestScene(sceneName, op);
			return op;
		}
	}
}
