/*
 * On its first frame, clears a home-screen flag when a menu exists and loads the region sync scene
 * just once.
 */
using Meldania.Engine;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuLaunch : MonoBehaviour
{
    private bool left = false;
    private float addBlankTime = 1;

    void Start()
    {
       
    }

    void Update()
    {
        if (!left)
        {
            if (AppLaunch.HasMenu)
            {
                HomeScreenCross.justLaunched = false;
            }
            SceneManager.LoadScene(typeof(AppRegionSyncScreen).Name);
            // Stops later frames from requesting the load again.
            left = true;
        }
    }

}
