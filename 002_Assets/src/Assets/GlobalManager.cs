/*
 * A manager that lasts across scenes and exposes itself through a static instance. It builds UI
 * dialogs by instantiating prefabs set in the inspector and returning their main component, and
 * plays sound effects through its own AudioSource. Message boxes are queued and turned on one at a
 * time from Update, and the queue is dropped on each scene load. Awake registers a certificate,
 * initializes options and calibration, and attaches worker and ad components. Pause handling
 * restarts the app after more than ten minutes away outside gameplay, and works with the Facebook
 * page coroutine to decide whether to open a web page instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

public class GlobalManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake; both PlaySFX overloads do nothing while it is null.
	/// </summary>
	public static GlobalManager instance = null;
	
	UIMsgBox currentMsgBox;
	/// <summary>
	/// Boxes wait here inactive until Update makes them the current box.
	/// </summary>
	Queue<UIMsgBox> msgBoxQueue = new Queue<UIMsgBox>();
    public GameObject uiMsgBox_prefab;
	public GameObject uiFacebookShare_prefab;
    public GameObject screenFader_prefab;
    public GameObject staticUpdates_prefab;
	public GameObject dailyLoginDialog_prefab;
    public GameObject dailyLoginDialogNewUI_prefab;
	public GameObject easyShop_prefab;
    public GameObject shopNewUI_prefab;
	public GameObject themeInfoDialogNewUI_prefab;
	public GameObject preGameDialog_prefab;
    public GameObject randomRewardDialog_prefab;
    public GameObject achievementCompleteDialog_prefab;
    public GameObject achievementCompleteDialogNewUI_prefab;
    public GameObject incentAdRewardDialog_prefab;
    public GameObject vipInfoDialog_prefab;
    public GameObject testCenterDialog_prefab;
    public GameObject themeShop_prefab;
    public GameObject event_prefab;
    public GameObject shareScreenshotDialog_prefab;
    public GameObject shareScreenshotDialog_new_prefab;
    public GameObject guardiansDialog_prefab;
    public GameObject postGameDialog_prefab;
    public GameObject youtubeRequest_prefab;
    public GameObject spriteManager;
    public SoundEffectManager soundEffectManager_prefab;
    public LocaleStrings[] supportedLocalString_prefabs;
  
    public UIFont font1;
    public UIFont font2;
    public UIFont font3;
    [HideInInspector]
    public UIAtlas menuAtlas;

    AudioSource audioSource;
    /// <summary>
    /// Static, so the manager created by the first Awake is reused by later instances rather than
    /// instantiated again.
    /// </summary>
    static SoundEffectManager soundEffectManager;

    /// <summary>
    /// Created empty in Awake.
    /// </summary>
    public Dictionary<string, AssetBundle> assetBundle;
    public Texture2D colorPlate;

    GameObject spriteManagerObj;
    /// <summary>
    /// Real time in seconds at the last pause, compared on resume to measure time away.
    /// </summary>
    float pauseTime;
    string lastLaunchURL;
    private bool bPause;

    /// <summary>
    /// liking is true while a Facebook page open is pending; leftApp_temp records that the app was
    /// paused during that window.
    /// </summary>
    private bool liking;
    private bool leftApp_temp;

    /// <summary>
    /// The box starts inactive and is queued, so the caller can fill it in before Update turns it
    /// on once every earlier box is gone.
    /// </summary>
    public UIMsgBox CreateUIMessageBox() {
        GameObject uiMsgBox_temp = GameObject.Instantiate(uiMsgBox_prefab) as GameObject;
        uiMsgBox_temp.SetActive(false);
        UIMsgBox uiMsgBox = uiMsgBox_temp.GetComponent<UIMsgBox>();
    	msgBoxQueue.Enqueue(uiMsgBox);
    	return uiMsgBox;
    }

	/// <summary>
	/// Not queued: the dialog appears as soon as it is instantiated, unlike message boxes.
	/// </summary>
	public UIFacebookShare CreateFacebookShareDialog() {
		GameObject fb_temp = GameObject.Instantiate(uiFacebookShare_prefab) as GameObject;
		UIFacebookShare fb = fb_temp.GetComponent<UIFacebookShare>();
		return fb;
	}
	
	public ScreenFader CreateScreenFader() {
        GameObject sf_prefab = GameObject.Instantiate(screenFader_prefab) as GameObject;
        return sf_prefab.GetComponent<ScreenFader>();
    }

    public StaticUpdatesDisplayer CreateStaticUpdateDisplay() {
        GameObject obj = Instantiate(staticUpdates_prefab) as GameObject;
        return obj.GetComponent<StaticUpdatesDisplayer>();
    }
    
    public AchievementCompleteDialog CreateAchievementCompleteDialog() {
        GameObject acd_prefab = GameObject.Instantiate(achievementCompleteDialog_prefab) as GameObject;
        return acd_prefab.GetComponent<AchievementCompleteDialog>();
    }
    
    public AchievementCompleteDialogNewUI CreateAchievementCompleteDialogNewUI() {
        GameObject acd_prefab = GameObject.Instantiate(achievementCompleteDialogNewUI_prefab) as GameObject;
        return acd_prefab.GetComponent<AchievementCompleteDialogNewUI>();
    }
    
	public DailyLogInDialog CreateDailyLoginDialog() {
		GameObject obj = GameObject.Instantiate (dailyLoginDialog_prefab) as GameObject;
		return obj.GetComponent<DailyLogInDialog>();
    }

    /// <summary>
    /// Uses the same prefab as CreateDailyLoginDialog and returns a different component, so it gets
    /// null unless that prefab carries DailyLogInNewDialog.
    /// </summary>
    public DailyLogInNewDialog CreateDailyLoginNewDialog()
    {
        GameObject obj = GameObject.Instantiate(dailyLoginDialog_prefab) as GameObject;
        return obj.GetComponent<DailyLogInNewDialog>();
    }

    public DailyLoginDialogNewUI CreateDailyLoginDialogNewUI()
    {
        GameObject obj = GameObject.Instantiate(dailyLoginDialogNewUI_prefab) as GameObject;
        return obj.GetComponent<DailyLoginDialogNewUI>();
    }


    public EasyShopDialog CreateEasyShop() {
        GameObject obj = GameObject.Instantiate(easyShop_prefab) as GameObject;
        return obj.GetComponent<EasyShopDialog>();
    }

    public ShopDialogNewUI CreateShopNewUI()
    {
        GameObject obj = GameObject.Instantiate(shopNewUI_prefab) as GameObject;
        return obj.GetComponent<ShopDialogNewUI>();
    }

    public ThemeInfoDialogNewUI CreateThemeInfoDialogNewUI()
    {
        GameObject obj = GameObject.Instantiate(themeInfoDialogNewUI_prefab) as GameObject;
        return obj.GetComponent<ThemeInfoDialogNewUI>();
    }

    public PreGameDialog CreatePreGameDialog() {
		GameObject obj = GameObject.Instantiate(preGameDialog_prefab) as GameObject;
		return obj.GetComponent<PreGameDialog>();
	}
	
	/// <summary>
	/// Shares preGameDialog_prefab with CreatePreGameDialog; GetComponent returns null if the
	/// prefab lacks PreGameDialog_New.
	/// </summary>
	public PreGameDialog_New CreatePreGameDialog_New() {
		GameObject obj = GameObject.Instantiate(preGameDialog_prefab) as GameObject;
		return obj.GetComponent<PreGameDialog_New>();
	}
    
    public RandomRewardCarousel CreateRandomRewardDialog() {
        GameObject obj = GameObject.Instantiate(randomRewardDialog_prefab) as GameObject;
        return obj.GetComponent<RandomRewardCarousel>();
    }
    
    /// <summary>
    /// Shares randomRewardDialog_prefab with CreateRandomRewardDialog and looks up the _New
    /// component on it.
    /// </summary>
    public RandomRewardCarousel_New CreateRandomRewardDialog_New() {
        GameObject obj = GameObject.Instantiate(randomRewardDialog_prefab) as GameObject;
        return obj.GetComponent<RandomRewardCarousel_New>();
    }
    
    public IncentAdRewardDialog CreateIncentAdRewardDialog() {
        GameObject obj = GameObject.Instantiate(incentAdRewardDialog_prefab) as GameObject;
        return obj.GetComponent<IncentAdRewardDialog>();
    }
    
	public VIPInfoDialog CreateVIPInfoDialog() {
		GameObject obj = GameObject.Instantiate(vipInfoDialog_prefab) as GameObject;
		return obj.GetComponent<VIPInfoDialog>();
	}

	public TestCenterDialog CreateTestCenterDialog() {
		GameObject obj = GameObject.Instantiate(testCenterDialog_prefab) as GameObject;
		return obj.GetComponent<TestCenterDialog>();
	}
	
    public ShareScreenshotDialog CreateShareScreenshot() {
        GameObject obj = GameObject.Instantiate(shareScreenshotDialog_prefab) as GameObject;
        return obj.GetComponent<ShareScreenshotDialog>();
	}

    public ShareScreenshotDialog_New CreateShareScreenshot_New() {
        GameObject obj = GameObject.Instantiate(shareScreenshotDialog_new_prefab) as GameObject;
        return obj.GetComponent<ShareScreenshotDialog_New>();
	}

    public ThemeShopManager CreateThemeShop() {
        GameObject obj = GameObject.Instantiate(themeShop_prefab) as GameObject;
        return obj.GetComponent<ThemeShopManager>();
	}
	
    public YoutubeRequest CreateYoutubeRequest() {
        GameObject obj = GameObject.Instantiate(youtubeRequest_prefab) as GameObject;
        return obj.GetComponent<YoutubeRequest>();
	}

    /// <summary>
    /// Returns an EventScreen already in the scene if there is one, so calling this twice doesn't
    /// stack two screens.
    /// </summary>
    public EventScreen CreateEventScreen()
    {
        EventScreen eventScreen = FindObjectOfType<EventScreen>();
        if (eventScreen == null)
        {
            GameObject obj = GameObject.Instantiate(event_prefab) as GameObject;
            return obj.GetComponent<EventScreen>();
        } else
        {
            return eventScreen;
        }
    }

    public GuardiansDialog CreateGuardiansDialog()
    {
        GameObject obj = GameObject.Instantiate(guardiansDialog_prefab) as GameObject;
        return obj.GetComponent<GuardiansDialog>();
    }
    
    public PostGameDialog CreatePostGameDialog() {
        GameObject obj = GameObject.Instantiate(postGameDialog_prefab) as GameObject;
        return obj.GetComponent<PostGameDialog>();
    }

    /// <summary>
    /// Instantiates the sprite manager once and caches it; Unity's null check also makes it build a
    /// new one if the cached object was destroyed.
    /// </summary>
    public SpriteManager GetSpriteManager()
    {
        if (spriteManagerObj == null)
        {
            spriteManagerObj = GameObject.Instantiate(spriteManager) as GameObject;
        }
        return spriteManagerObj.GetComponent<SpriteManager>();
    }

    public Sprite GetSprite(string name)
    {
        return GetSpriteManager().GetSprite(name);
    }

	/// <summary>
	/// True only when the game variable parses as true and both the selected and detected region
	/// ids are "TH". A value that fails bool.TryParse leaves gv_mode false.
	/// </summary>
	public bool IsSelectModeEnable()
	{
		bool gv_mode = false;
		bool.TryParse ("" + GameVarsTable.Instance.GetValueYesNo ("ClassicModeEnabled"), out gv_mode);
		Debug.Log ("GameVarsTable.Instance.GetValueYesNo(ClassicModeEnabled).ToString() " + GameVarsTable.Instance.GetValueYesNo ("ClassicModeEnabled").ToString());
		Debug.Log ("AppRegionMeta.SelectedAppRegionId " + AppRegionMeta.SelectedAppRegionId);
		Debug.Log ("AppRegionMeta.DetectedUserRegionId " + AppRegionMeta.DetectedUserRegionId);
		if (gv_mode) {
			return AppRegionMeta.SelectedAppRegionId == "TH" && AppRegionMeta.DetectedUserRegionId == "TH";
		} else {
			return false;
		}
	}

    /// <summary>
    /// instance is set first because AddComponent runs the added component's Awake at once, and
    /// those components can then see this manager.
    /// </summary>
    void Awake() {
        instance = this;

        var endCert = Resources.Load("cert") as TextAsset;
        AndroidHttpsHelper.AddCertificate("-----BEGIN CERTIFICATE-----\nCERTIFICATE_PLACEHOLDER\n-----END CERTIFICATE-----");
        Resources.UnloadAsset(endCert);

    	Options.Initialize();
        Calibrate.Initialize();

        assetBundle = new Dictionary<string, AssetBundle>();
        this.gameObject.AddComponent<DatabaseHubWorker>();
        this.gameObject.AddComponent<FileManagerWorker>();
        this.gameObject.AddComponent<VIPManagerInstance>();
        AdNetwork._instance = this.gameObject.AddComponent<AdNetwork>();

        // Only creates the sound effect manager when the static reference is empty, so a second
        // GlobalManager doesn't make a duplicate.
        if (soundEffectManager == null) {
            soundEffectManager = Instantiate(soundEffectManager_prefab) as SoundEffectManager;
        }
        
       	// Keeps this object and its added worker components alive across scene loads.
       	DontDestroyOnLoad(this.gameObject);
    }
    
    void CreateManager(GameObject prefab) {
        GameObject obj = Instantiate(prefab) as GameObject;
        obj.transform.parent = this.gameObject.transform;
    }

    /// <summary>
    /// The AudioSource must be on this GameObject; spatialBlend 0 makes effects play as flat 2D
    /// sound, whatever the listener's position.
    /// </summary>
    void Start() {
        FacebookRequest.CheckLaunchURL();

        audioSource = GetComponent<AudioSource>();
        audioSource.spatialBlend = 0.0f;

        bPause = false;
    }
    void Update() {
        // Shows one box at a time: when the current box reports isDestroyed it is released, and a
        // later Update turns on the next queued box.
        if(currentMsgBox != null) {
        	if(currentMsgBox.isDestroyed) {
        		currentMsgBox = null;
        	}
        } else {
        	if(msgBoxQueue.Count > 0) {
        		currentMsgBox = msgBoxQueue.Dequeue();
        		currentMsgBox.gameObject.SetActive(true);
        	}
        }

    }

    /// <summary>
    /// A resume triggers a launch-URL check. For the timeout, pausing at 100 s and resuming at 800
    /// s gives 700 s, about 11.7 minutes, which is over 10. That restarts the app unless the game
    /// is in play. bPause keeps this check to one per pause.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
            FacebookRequest.CheckLaunchURL();
        }

        if (pause) {
            pauseTime = DateTimeLib.realtimeSinceStartup;
            bPause = true;
        }
        else {
            float nowTime = DateTimeLib.realtimeSinceStartup;
            float stayTime = (float)TimeSpan.FromSeconds(nowTime - pauseTime).TotalMinutes;
            if (stayTime > 10) {
                if (bPause) {
                    // user stop too long (10mins), need to go back to splash screen
                    bPause = false;
                    if (TheGame.State != TheGameState.InGame)
                    {
                        AppLaunch.Restart();
                    }
                }
            }
        }

	// A pause while OpenFacebookPage is pending means the Facebook app took over, so the coroutine
	// skips the browser page.
	if (pause && liking) {
	  leftApp_temp = true;
	}
    }
    
    /// <summary>
    /// A new scene drops the shown message box and any queued ones, then forces a garbage
    /// collection.
    /// </summary>
    void OnLevelWasLoaded(int level) {
    	ActivityView.Hide();
    	
    	if(currentMsgBox != null) {
    		Destroy(currentMsgBox);
    		currentMsgBox = null;
    	}
    	
    	msgBoxQueue.Clear();
      System.GC.Collect();
    }


    /// <summary>
    /// Sets the flags before starting the coroutine, so a pause caused by the app link is recorded
    /// by OnApplicationPause.
    /// </summary>
    public void OpenFacebookPage(string openGraphId,  Action callback)
    {

      liking = true;
      leftApp_temp = false;
	  StartCoroutine(OpenFacebookPagePrivate(openGraphId, callback));
    }


    /// <summary>
    /// Tries the app URL scheme first, then waits one second. If no pause was seen, it opens the
    /// web URL as well. It then clears both flags and, if given a callback, runs it half a second
    /// later.
    /// </summary>
    System.Collections.IEnumerator OpenFacebookPagePrivate(string openGraphId,  Action callback)
    {
      Application.OpenURL( ClientSettings.CreateFacebookURLScheme (openGraphId));
      yield return new WaitForSeconds(1);

      if (!leftApp_temp) {
	  Application.OpenURL( ClientSettings.CreateFacebookURL	(openGraphId));
      }

      leftApp_temp = false;
      liking = false;

      if (callback != null)
      {
          yield return new WaitForSeconds(0.5f);
          callback();
      }
      yield break;
  }

    /// <summary>
    /// Volume comes from the SFXValue pref on a 0 to 100 scale, default 100, so a stored 75 plays
    /// at 0.75.
    /// </summary>
    public static void PlaySFX(AudioClip audioClip) {
        if (instance == null) {
            return;
        }

        int temp_val = PlayerPrefSettings.WrapGetPositiveInt("SFXValue", 100);
        float volume = temp_val / 100.0f;
        instance.audioSource.PlayOneShot(audioClip, volume);
    }

    /// <summary>
    /// The enum value is cast to an index into the sound effect manager; a null clip for that slot
    /// is skipped silently.
    /// </summary>
    public static void PlaySFX(SoundEffectManager.SFXLocation location) {
        if (instance == null) {
            return;
        }
        
        int temp_val = PlayerPrefSettings.WrapGetPositiveInt("SFXValue", 100);
        float volume = temp_val / 100.0f;

        AudioClip audioClip = soundEffectManager.GetAudioClip((int)location);
        if (audioClip != null) {
            instance.audioSource.PlayOneShot(audioClip, volume);
        }
    }

}
