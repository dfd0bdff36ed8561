/*
 * Shows the first splash: the camera background fades from black to white over one second, a sound
 * plays once after 0.7 seconds, and after 3.5 seconds the scene named after AdSplashScreen loads.
 * The clip and texture are cached in Start so that OnDestroy can unload them.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
    public UnityEngine.Camera cam;
    public AudioSource aud;

    public UITexture uiTexture;
    private float color = 0f;
    private float delay = 0.7f;
    private float audiodelay = 0.4f;

    private float length = 3.5f;
    private bool played = false;


    private AudioClip aclip;
    private Texture2D splashTexture;


    private float addWaitTime = 8f;

    // Use this for initialization
    void Start()
    {
        aclip = aud.clip;
        splashTexture = uiTexture.mainTexture as Texture2D;
    }

    void OnDestroy()
    {
        ResourceHelper.Unload(ref aclip);
        ResourceHelper.Unload(ref splashTexture);
    }

    // Update is called once per frame
    void Update()
    {

        delay -= Time.deltaTime;
        audiodelay -= Time.deltaTime;

        if (length > 0f)
        {
            color += Time.deltaTime * 1f;
            color = Mathf.Clamp01(color);
            cam.backgroundColor = new UnityEngine.Color(color, color, color, 1f);
            length -= Time.deltaTime;
        }
        // Both delays must expire, so with 0.7 and 0.4 the sound starts at 0.7 seconds.
        if (delay < 0f && audiodelay < 0f && length > 0f && !played) {
            aud.Play();
            played = true;
        }
        if (length < 0f) {
			SceneManager.LoadScene(typeof(AdSplashScreen).Name);
		}

    }
}
