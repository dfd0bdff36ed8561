/*
 * Keeps the wifi-recommendation popup alive across scene loads with region-localized text, and
 * destroys it once the active scene is neither GlobalSyncScreen nor PatchScreen.
 */
using UnityEngine;

[System.Serializable]
public class WifiPopupController : MonoBehaviour 
{    
	public UILabel wifiText;
	private void Start()
	{
		if(AppRegionMeta.Active != null)
		{
			wifiText.text = AppRegionMeta.Active.GetAttribute("WifiRecommendedText", wifiText.text);
		}
		DontDestroyOnLoad(gameObject);
	}

    private void Update()
    {
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != typeof(GlobalSyncScreen).Name 
			&& UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != typeof(PatchScreen).Name)
		{
			Destroy(gameObject);
		}
	}
}
