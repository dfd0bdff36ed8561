/*
 * Shows the publisher logo for the selected app region, records a matching analytics screen and
 * plays a sound. It then fades into PatchScreen after 2.2 seconds or on a key press.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;

public class SplashScreen2 : MonoBehaviour
{
    public AudioClip sfx_meldania;
    public GameObject publisher_meldania;
    public GameObject publisher_tormevan;
    public GameObject publisher_ralveto;

    public GameObject wifiAlert;


    private float length = 2.2f;
    private bool skipping = false;

    private float wifiAlertTime = 0;

    private bool loaded = false;

    // Use this for initialization
    void Start()
    {

		// An active region meta, or the publisher id compared first below, skips the logos and
		// goes straight to PatchScreen.
		if(AppRegionMeta.Active!=null || AppRegionMetaTable.Instance.GetPublisherId(AppRegionMeta.SelectedAppRegionId) == "meldania")
		{
			SceneManager.LoadScene(typeof(PatchScreen).Name);
			return;
		}

        publisher_meldania.SetActive(AppRegionMetaTable.Instance.GetPublisherId(AppRegionMeta.SelectedAppRegionId) == "meldania");
        publisher_tormevan.SetActive(AppRegionMetaTable.Instance.GetPublisherId(AppRegionMeta.SelectedAppRegionId) == "tormevan");
        publisher_ralveto.SetActive(AppRegionMetaTable.Instance.GetPublisherId(AppRegionMeta.SelectedAppRegionId) == "ralveto");
        // Any id matching neither of the first two checks is tracked by the last call.
        if (publisher_meldania.activeSelf)
        {
            MeldaniaAnalyticsTagManager.TrackScreenSplashScreenMeldania();
        }
        else if (publisher_ralveto.activeSelf)
        {
            MeldaniaAnalyticsTagManager.TrackScreenSplashScreenRALVETOMeldania();
        }
        else
        {
            MeldaniaAnalyticsTagManager.TrackScreenSplashScreenTormevanMeldania();
        }

        wifiAlert.SetActive(false);

        GlobalManager.PlaySFX(this.sfx_meldania);
    }

	// Update is called once per frame
	void Update ( ) {
		if ( Input.anyKeyDown ) {
			this.skipping = true;
		}
		if ( this.length > 0f ) {
			this.length -= Time.deltaTime;
		}
		
		if ( !this.loaded ) {
			// A key press in the first second is remembered and takes effect once one second has
			// passed; loaded makes the fade start only once.
			if ( this.length < 0f || (this.skipping && Time.timeSinceLevelLoad > 1f) ) {
				this.loaded = true;
				ScreenFader.FadeIn( 4.5f, delegate {

					SceneManager.LoadScene(typeof(PatchScreen).Name);

				}
				);
			}
		}
	}
}
