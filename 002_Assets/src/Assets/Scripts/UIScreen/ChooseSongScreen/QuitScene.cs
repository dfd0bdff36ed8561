using UnityEngine;

// The scene of that name: it quits the program.
public class QuitScene : MonoBehaviour
{
    void Awake()
    {
        Application.Quit();
    }
}
