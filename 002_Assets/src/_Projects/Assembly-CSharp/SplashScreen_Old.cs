/*
 * Plays a white fade and a sound for 3.5 seconds while pre-downloading two ads, then loads
 * AdSplashScreen.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;

public class SplashScreen_Old : MonoBehaviour
{
    public UnityEngine.Camera cam;
    public AudioSource aud;
    private float color = 0f;
    private float delay = 0f;
    private float audiodelay = 0.2f;

    private float length = 3.5f;
    private bool played = false;

    private float addWaitTime = 6f;
    private bool downloadingAd = false;


    // Use this for initialization
    void Start()
    {
        // downloadingAd takes the call's result and is cleared by the completion callback.
        downloadingAd = Ad.TryPreDownload("SplashAd", delegate()
		{
            downloadingAd = false;
        }
        );

        Ad.TryPreDownload("LoadingAd");
    }

    // Update is called once per frame
    void Update()
    {


        delay -= Time.deltaTime;
        audiodelay -= Time.deltaTime;

        // delay starts at 0, so the fade begins on the first frame.
        if (delay < 0f && length > 0f)
        {
            color += Time.deltaTime * 1f;
            color = Mathf.Clamp01(color);
            cam.backgroundColor = new UnityEngine.Color(color, color, color, 1f);
            length -= Time.deltaTime;
        }
        if (audiodelay < 0f && length > 0f && !played)
        {
            aud.Play();
            played = true;
        }

        if (length < 0f)
        {
            // If the splash ad is still downloading, the scene change waits up to 6 more seconds,
            // about 9.5 seconds in total at most.
            if (downloadingAd && addWaitTime > 0)
            {
                addWaitTime -= Time.deltaTime;
            }
            else
            {

				SceneManager.LoadScene(typeof(AdSplashScreen).Name);
            }
        }

    }
}
