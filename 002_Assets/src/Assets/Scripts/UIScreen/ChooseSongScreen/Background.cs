using UnityEngine;

// The menus' backdrop: its animated layer is off in low-graphics mode, and it takes the Thapster-mode look
// while that mode is picked.
public class Background : MonoBehaviour
{
    public GameObject animatedLayer;
    public GameObject thapsterModeLayer;

    public static void TryUpdate()
    {
        Background background = FindObjectOfType<Background>();
        if (background != null)
            background.UpdateLook();
    }

    void Start()
    {
        UpdateLook();
    }

    void UpdateLook()
    {
        animatedLayer.SetActive(!Options.LowGraphics);
        thapsterModeLayer.SetActive(TheGame.IsThapsterMode);
    }
}
