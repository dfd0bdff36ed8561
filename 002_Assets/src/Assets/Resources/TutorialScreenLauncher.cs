/*
 * Loads the scene named after the TutorialScreen type, replacing the current scene.
 */
using UnityEngine.SceneManagement;

public static class TutorialScreenLauncher
{
    public static void Load()
    {
        SceneManager.LoadScene(typeof(TutorialScreen).Name);
    }
}
