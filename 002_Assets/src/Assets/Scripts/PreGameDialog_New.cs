/*
 * Drives the pre-game popup for one song: the player picks difficulty, speed, video quality and
 * items, then starts play or closes. Show goes through _Instantiate, which closes any previous
 * dialog, creates a new one and sets productId and the callbacks before Start runs. Start picks
 * classic or YouTube mode from whether the product has a background video, then calls UpdateUI.
 * The pending choices live in tempLane, tempDifficulty and tempSpeed and are saved to
 * PlayerPrefSettings on each change. DoPlayFree copies them into TheGame, and so does
 * DifficultyChange when applyDifficultyChange is set. Closing runs through the popup's
 * close-animation callback into Close, which fires onClosed once and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PreGameDialog_New : MonoBehaviour {

	const int LIVECOUNT_UPDATE_INTERVAL = 7;
	public TweenScale tweenScale;
    public TweenScale vipExpireTweenScale;
    public GameObject youtubeThumbnail;

	public Toggle itemsToggle;
	public Toggle themeToggle;
	public Toggle basicToggle;
	public Toggle normalToggle;
	public Toggle expertToggle;

    public Toggle basicToggleForTutorial;
    public Toggle normalToggleForTutorial;
    public Toggle expertToggleForTutorial;

	public GameObject itemsGroup;
	public GameObject themeGroup;
	public GameObject itemsView;
    public GameObject themeView;
    public GameObject VIPExpire;

    public Text songNameText;
	public Text songLengthText;
	public Text songBPMText;
	public Text levelDesignerText;
	
	public Text itemsText;
	public Text themeText;
	public Text basicText;
	public Text normalText;
	public Text expertText;
	public Text difficultyText;
	public Text starText;

	public Text speedText;
	public Text youtubeQualityText;
	public Text youtubeQualityTextForTutorial;

	public Text playText;
	public Text playLockedText;
	public Text playUnlockLVText;

	public GameObject lockImage;

	public Dropdown youtubeQualityDropdown;
	public Slider difficultySlider;
	public Slider speedSlider;
	public Slider speedSliderForTutorial;

	public Button PlayButton;

	public IncentAdComponent incentAdComponent;

	public GameObject stepDifficultySlider;

	public Image rankImage;
	public Image trophyImage;

    public GameObject itemsArrowLeft;
    public GameObject itemsArrowRight;
    public GameObject themeArrowLeft;
    public GameObject themeArrowRight;
    PreGameItemManager itemManager;

	System.Action onClosed;
	System.Action onStarting;
	string productId;
	bool isThapsterMode;
	bool enableBackground;
	Camera canvasCamera;

	public Text pregame_items;
	public Text pregame_theme;
	public Text pregame_difficulty;
	public Text pregame_game_speed;

	public Animator preGamePopupAnimator;
	public Animator VIPExpirePopupAnimator;
    public AspectRatioFitter ratio;

    public GameObject tutorialPanel;

	/// <summary>
	/// Pending lane, difficulty and speed shown in the dialog. UpdateUI loads them from saved
	/// settings, the click handlers change them, and DoPlayFree copies all three into TheGame at
	/// play time.
	/// </summary>
	Lane tempLane;
	Difficulty tempDifficulty;
	float tempSpeed;

	const string YOUTUBE_PREVIEW_QUALITY = "240p";
	bool youtubeStarted;
	bool playingYoutube;
	bool cachingYoutube;
	bool isYoutubeLoading;
	bool justBought;
	bool isDefaultThapsterMode;

	/// <summary>
	/// Static switch read by DifficultyChange. While true, each difficulty click also writes lane
	/// and difficulty into TheGame; while false, only the saved settings and the UI change.
	/// </summary>
	public static bool applyDifficultyChange = true;

    /// <summary>
    /// Only wires up things that need no product: the back-button handler, the canvas camera and
    /// the popup animation callbacks.
    /// </summary>
    private void Awake() {
		canvasCamera = null;

		// Close stays registered as the back handler until OnDestroy unregisters it.
		HardwareBack.Register(Close, -1, false);

		AccountPortal.ResetAllCurrencyBias();

		// The first object tagged uGUICamera becomes the canvas camera. With none, the canvas
		// keeps the camera and sorting layer set on the prefab.
		GameObject[] tagObjs = GameObject.FindGameObjectsWithTag("uGUICamera");
		Canvas tempCanvas = this.GetComponent<Canvas>();
		if( tagObjs.Length > 0 ) {
			Camera tjc = tagObjs[0].GetComponent<Camera>();
			tempCanvas.worldCamera = tjc;
			tempCanvas.sortingLayerName = "UI";
		}

		if ( preGamePopupAnimator != null ) {
			PopupController controller = preGamePopupAnimator.GetComponent<PopupController>();
			if ( controller != null ) {
				// When the open animation ends, the tutorial panel is shown. When the close
				// animation ends, AnimateCloseDone calls Close, so CloseCall destroys the dialog
				// only through this callback.
				controller.AnimationFinishCallback(preGamePopupAnimator, AnimateOpenDone, AnimateCloseDone);
			}
		}

		if ( VIPExpirePopupAnimator != null ) {
			PopupController controller = VIPExpirePopupAnimator.GetComponent<PopupController>();
			if ( controller != null ) {
				// The VIP popup only needs a close hook, which hides it again without closing the
				// main dialog.
				controller.AnimationFinishCallback(VIPExpirePopupAnimator, null, AnimateVIPExplireCloseDone);
			}
		}

    }

	/// <summary>
	/// Keeps the local isThapsterMode flag, which is passed to PlayRequest, in step with the global
	/// TheGame.GamePlayMode.
	/// </summary>
	public void ChangeMode(GamePlayMode mode) {
		isThapsterMode = (mode == GamePlayMode.Thapster);
		TheGame.GamePlayMode = mode;
	}

	private void UpdateLocalizedTexts() {
	}

	/// <summary>
	/// Runs after Close destroys the object: unregisters the back handler that Awake registered,
	/// resets the currency bias again and fades ThemeSong back in.
	/// </summary>
	private void OnDestroy() {
		if( canvasCamera != null )
			Destroy(canvasCamera);

		isDestroyed = true;
		HardwareBack.Unregister(Close);
		AccountPortal.ResetAllCurrencyBias();
		ThemeSong.FadeIn();
	}

	void Start()
	{
        // Cleared on each opening, so an earlier ad reward cannot let DoPlayFree reach its
        // watch-ads branch.
        TheGame.PlayByWatchAds = false;

        itemManager = GetComponent<PreGameItemManager>();
        itemManager.InitPreGameItem(this);
        itemManager.itemsShop.SetActive(true);
        itemManager.themeShop.SetActive(false);

        // Init game mode
        string youtubeVideoId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);
        // The background video id decides the mode. With none, the dialog uses classic mode with
        // three difficulty steps (slider 0 to 2) and a square thumbnail; with one, it uses YouTube
        // mode with two steps and the quality dropdown.
        if (string.IsNullOrEmpty(youtubeVideoId))
        {
            TheGame.GameMode = TheGameMode.Classic;
            stepDifficultySlider.SetActive(true);
            difficultySlider.maxValue = 2;
            ratio.aspectRatio = 1.0f;
            youtubeQualityDropdown.gameObject.SetActive(false);
        }
        else
        {
            TheGame.GameMode = TheGameMode.YouTube;
            stepDifficultySlider.SetActive(false);
            difficultySlider.maxValue = 1;
            youtubeQualityDropdown.gameObject.SetActive(true);
        }

        MeldaniaAnalyticsTagManager.TrackScreenPreGameDialog(ProductsTable.Instance.GetName(productId));

		UpdateUI();

		if ( preGamePopupAnimator != null ) {
			// The popup appears one second after Start; startDialog also makes sure the VIP popup
			// starts hidden.
			Invoke ("startDialog", 1.0f);
		}
	}

	public void startDialog()
	{
		preGamePopupAnimator.gameObject.SetActive(true);
		VIPExpirePopupAnimator.gameObject.SetActive(false);
	}

	/// <summary>
	/// Invoked by PlayCall_Free for a VIP song while VIP is not active; CloseVIPExpireDialog closes
	/// it again through its animation.
	/// </summary>
	public void startVIPExpireDialog()
	{
		VIPExpire.SetActive (true);
		VIPExpirePopupAnimator.gameObject.SetActive (true);
	}

	/// <summary>
	/// Try to restart this dialog.
	/// </summary>
	public static void TryRestart() {
		// Restarts the dialog found in the scene, if any, and does nothing when none exists.
		PreGameDialog_New dialog = FindObjectOfType<PreGameDialog_New>();
		if( dialog != null )
			dialog.Restart();
	}

	/// <summary>
	/// Restart this dialog.
	/// </summary>
	public void Restart() {
		// The settings are copied into locals first because Close clears _instance and destroys
		// this object. Nulling onClosed keeps the caller's close callback from firing now; the
		// same callback is handed to the new dialog instead.
		System.Action onClosed = this.onClosed;
		System.Action onStarting = this.onStarting;
		string productId = this.productId;
		bool isThapsterMode = this.isThapsterMode;
		bool enableBackground = this.enableBackground;

		// Suppress onClosed.
		this.onClosed = null;

		Close();

		Show(productId, isThapsterMode, onClosed, enableBackground, onStarting);
	}
	
	void UpdateUI() {
		// UpdateUI shows nothing until _Instantiate has set productId.
		if( string.IsNullOrEmpty(productId) )
			return;

		// Saved choices default to four lanes, easy and speed 1.0.
		tempLane = (Lane)PlayerPrefSettings.GetInt("Lane", (int)Lane.lane4);
		tempDifficulty = (Difficulty)PlayerPrefSettings.GetInt("Difficulty", (int)Difficulty.easy);
		tempSpeed = PlayerPrefSettings.GetFloat("Speed_Multiplier", 1.0f);

		if ( (int)TheGame.Difficulty == 0 ) { // First play / not yet decide
			TheGame.Mode = (Lane)tempLane;
			TheGame.Difficulty = (Difficulty)tempDifficulty;
		}

		// Medium is not offered in YouTube mode (its toggle is hidden below), so a saved medium
		// falls back to easy on four lanes.
		if ( ( tempDifficulty == Difficulty.medium ) && TheGame.GameMode == TheGameMode.YouTube ) {
			tempLane = Lane.lane4;
			tempDifficulty = Difficulty.easy;
		}

		// Lane count follows difficulty. In classic mode hard forces five lanes and easy forces
		// three, while medium keeps the saved lane; in YouTube mode every difficulty plays on four
		// lanes. Example: saved lane4 with hard in classic becomes lane5.
		if (TheGame.GameMode == TheGameMode.Classic) {
			if( tempDifficulty == Difficulty.hard ) {
				if ( tempLane != Lane.lane5 ) {
					tempLane = Lane.lane5;
				}
			}
			else if( tempDifficulty == Difficulty.easy ) {
				if ( tempLane != Lane.lane3 ) {
					tempLane = Lane.lane3;
				}
			}
		}
		else if (TheGame.GameMode == TheGameMode.YouTube) {
			if ( tempLane != Lane.lane4 ) {
				tempLane = Lane.lane4;
			}
		}
			
		int sliderValue = (int)this.difficultySlider.value;
		normalToggle.gameObject.SetActive(!(TheGame.GameMode == TheGameMode.YouTube));
        normalToggleForTutorial.gameObject.SetActive(!(TheGame.GameMode == TheGameMode.YouTube));

		// One toggle pair is turned on from tempDifficulty; any value other than hard or medium
		// counts as basic.
		if ( tempDifficulty == Difficulty.hard) {
			expertToggle.isOn = true;
			expertToggleForTutorial.isOn = true;
		}
		else if ( tempDifficulty == Difficulty.medium) {
			normalToggle.isOn = true;
			normalToggleForTutorial.isOn = true;
		}
		else  {
			basicToggle.isOn = true; 
			basicToggleForTutorial.isOn = true; 
		}

		// The slider is the inverse of SpeedChange's formula: speed 1.0 gives slider 0, and speed
		// 2.5 gives 3. A stored speed of 0.5 or less, or 5 or more, leaves both sliders where they
		// were, while tempSpeed keeps the stored value.
		if ( tempSpeed > 0.5f && tempSpeed < 5.0f )
        {
			speedSlider.value = tempSpeed / 0.5f - 2;
			speedSliderForTutorial.value = tempSpeed / 0.5f - 2;
		}

		//Setup youtubeQuailty dropdown value.
		int youtubeQualityDropdownPivot = 0;
		// Finds the dropdown index whose label equals the preferred quality. If none matches, the
		// labels and selection are left unchanged; if several match, the last one wins.
		foreach(Dropdown.OptionData optionData in youtubeQualityDropdown.options)
        {
			if( optionData.text.Equals(Options.PreferredYoutubeQuality) )
            {
				youtubeQualityText.text = optionData.text;
				youtubeQualityTextForTutorial.text = optionData.text;
				youtubeQualityDropdown.value = youtubeQualityDropdownPivot;
			}
			youtubeQualityDropdownPivot++;
		}

		songNameText.text = ProductsTable.Instance.GetDisplayName(productId);
		songLengthText.text = ProductsTable.Instance.GetLength(productId);
		songBPMText.text = ProductsTable.Instance.GetBPM(productId);
		// The text holds the XXXXX placeholder only until the first call, so later UpdateUI calls
		// on the same object keep the composer name first filled in.
		levelDesignerText.text = levelDesignerText.text.Replace("XXXXX", ProductsTable.Instance.GetAttribute(productId, "MidiComposer"));
		UpdateDifficultyUI();
		UpdateSpeedUI();
		UpdatePlayButtonUI();
		UpdateRankAndTrophy();

        if (youtubeThumbnail != null)
        {
            YoutubeThumbnail_New thumbnail = youtubeThumbnail.GetComponent<YoutubeThumbnail_New>();
            thumbnail.SetUp(productId);
        }
    }
	
	void Update() {}

	void CheckAutoPlayYoutube() {}

	void BuyCall() {}
	
	/// <summary>
	/// Play checks run in order. A locked song shows the lock dialog, and a valid trial starts
	/// trial play. A VIP song while VIP is not active opens the VIP expire popup after 0.25
	/// seconds. Otherwise DoPlayFree runs, possibly after the mobile data warning.
	/// </summary>
	void PlayCall_Free() {
        MeldaniaAnalyticsTagManager.TrackEventPreGame("click play");
        if ( ProductLocker.IsLockedSong( productId, tempLane, tempDifficulty ) ) {
			ProductLocker.ShowDialog( productId, tempLane, tempDifficulty );
			return;
		}

		if ( PlayRequest.IsTrialValid(isThapsterMode, productId) ) {
			InitPlay();
			PlayRequest.StartGame_TrialPlay(productId, onStarting);
		}
		else {
            if (ProductsTable.Instance.IsVIP(productId) && !VIPManagerInstance.Instance.IsActive())
            {
                Invoke("startVIPExpireDialog", 0.25f);                
                return;
            }

            // When TryAlert returns true, the decision is left to the message box: Play calls
            // DoPlayFree, and Cancel clears the remembered session alert. When it returns false,
            // play starts at once below.
            if ( ProductsTable.Instance.IsYouTubeVideoLevel(productId) && Alerts.TryAlert( AlertType.MobileDataCharge, delegate {
				MeldaniaAnalyticsTagManager.TrackEventMobileDataWarning();
				MeldaniaAnalyticsTagManager.TrackScreenMobileDataWarning();

				MsgBox.TwoOptions(Locale.Strings.warning, Locale.Strings.warning_streamingVideo, Locale.Strings.play, Locale.Strings.cancel, delegate {
					MeldaniaAnalyticsTagManager.TrackEventMobileDataWarningConfirm();
					DoPlayFree();
				}, delegate {
					MeldaniaAnalyticsTagManager.TrackEventMobileDataWarningCancel();
					Alerts.ClearMemorizedSessionAlert(AlertType.MobileDataCharge);
				}, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
			} ) ) {
				return;
			}

			DoPlayFree();
		}
	}

    /// <summary>
    /// The guardian ids are looked up under the theme id just read, so both outputs refer to the
    /// same theme.
    /// </summary>
    void GetThemeAndGuardiansSelection(out string selectedThemeProductId, out string[] selectedGuardianInstanceIds)
    {
        // Theme.
        selectedThemeProductId = UserTheme.LastSelectedTheme;

        // Guardians.
        selectedGuardianInstanceIds = GuardianOrderCache.Get(selectedThemeProductId, true);
    }

	/// <summary>
	/// Commits the pending choices to TheGame, then starts the kind of play PlayRequest predicts,
	/// passing the item manager's enabled items. If the prediction is none of Free, Purchased or
	/// Pass, play starts only when a successful ad set PlayByWatchAds; otherwise nothing happens.
	/// </summary>
	void DoPlayFree() { //free play
		TheGame.Mode = tempLane;
		TheGame.Difficulty = tempDifficulty;
		TheGame.Speed_Multiplier = tempSpeed;

		string playMode = PlayRequest.PredictPlayMode(isThapsterMode, productId);
		string name = ProductsTable.Instance.GetDisplayName(productId);

		if (playMode == "Free") {
			MeldaniaAnalyticsTagManager.TrackEventPreGamePlayButton(name, "Free");

			InitPlay();
			PlayRequest.StartGame_FreePlay(productId, itemManager.GenerateEnabledItemArray(), onStarting, null, null);
		}
		else if (playMode == "Purchased") {
			MeldaniaAnalyticsTagManager.TrackEventPreGamePlayButton(name, "Purchased");

			InitPlay();
			PlayRequest.StartGame_PurchasedPlay(productId, itemManager.GenerateEnabledItemArray(), onStarting, null, null);
		}
		else if (playMode == "Pass") {
			InitPlay();
			PlayRequest.StartGame_PassPlay(productId, itemManager.GenerateEnabledItemArray(), onStarting, null, null);
		}
		else if (TheGame.PlayByWatchAds) {
			InitPlay();
			PlayRequest.StartGame_FreePlay(productId, itemManager.GenerateEnabledItemArray(), onStarting, null, null);
		}
	}

    void InitPlay()
    {
        return;
    }

	/// <summary>
	/// Only starts the close animation; Close runs later from AnimateCloseDone. With no popup
	/// animator, nothing closes.
	/// </summary>
	public void CloseCall() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);

		if ( preGamePopupAnimator != null )
		{
			preGamePopupAnimator.Play("Popup_Close");
		}
	}
	
	public void PlayCall() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		PlayCall_Free();
	}
	
	/// <summary>
	/// Acts only when the items group is hidden, so clicking the tab already shown plays no sound.
	/// The two tabs swap group, shop panel and label colours.
	/// </summary>
	public void ClickItemsToggle() {
		if( itemsGroup.activeSelf == false ) {
			GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
			itemsGroup.SetActive(true);
			themeGroup.SetActive(false);
            itemManager.itemsShop.SetActive(true);
            itemManager.themeShop.SetActive(false);
			itemsText.color = ColorPicker.GetColor(ColorPickerIndex.G, ColorPickerIndex.B);
			themeText.color = ColorPicker.GetColor(ColorPickerIndex.G, ColorPickerIndex.A);
            
			Debug.Log("CLICK ITEMs");
		}
	}
	
	public void ClickThemeToggle() {
		if( themeGroup.activeSelf == false ) {
			GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
			themeGroup.SetActive(true);
			itemsGroup.SetActive(false);
            itemManager.themeShop.SetActive(true);
            itemManager.itemsShop.SetActive(false);
			themeText.color = ColorPicker.GetColor(ColorPickerIndex.G, ColorPickerIndex.B);
			itemsText.color = ColorPicker.GetColor(ColorPickerIndex.G, ColorPickerIndex.A);
			Debug.Log("CLICK THEME");
		}
	}

	/// <summary>
	/// Each difficulty button picks a lane and difficulty pair for the current mode, then
	/// DifficultyChange saves it and refreshes stars, play button and rank. In YouTube mode, basic
	/// and expert both use four lanes.
	/// </summary>
	public void ClickBasicToggle() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		tempLane = ( TheGame.GameMode == TheGameMode.YouTube ) ? Lane.lane4 : Lane.lane3;
		tempDifficulty = Difficulty.easy;
		DifficultyChange();
	}
	
	public void ClickNormalToggle() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		tempLane = Lane.lane4;
		// UpdateUI hides this toggle in YouTube mode; if it is clicked there, it selects hard.
		tempDifficulty = ( TheGame.GameMode == TheGameMode.YouTube ) ? Difficulty.hard : Difficulty.medium;
		DifficultyChange();

    }
	
	public void ClickExpertToggle() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		tempLane = ( TheGame.GameMode == TheGameMode.YouTube ) ? Lane.lane4 : Lane.lane5;
		tempDifficulty = Difficulty.hard;
		DifficultyChange();
	}

	/// <summary>
	/// Lane and difficulty are saved and Save is called at once, so the choice persists even when
	/// applyDifficultyChange leaves TheGame untouched.
	/// </summary>
	public void DifficultyChange() {
        if ( applyDifficultyChange ) {
		    TheGame.Mode = tempLane;
		    TheGame.Difficulty = tempDifficulty;
		}

        PlayerPrefSettings.SetInt("Lane", (int)tempLane);
		PlayerPrefSettings.SetInt("Difficulty", (int)tempDifficulty);

        PlayerPrefSettings.Save();
		UpdateDifficultyUI();
		UpdatePlayButtonUI();
		UpdateRankAndTrophy();
	}
	
	/// <summary>
	/// Ignored while the slider is hidden. The value is cut to an integer and mapped to speed in
	/// half steps: slider 0 gives 1.0, and slider 4 gives 3.0. Any change also switches off the
	/// speed item.
	/// </summary>
	public void SpeedChange() {
		if( speedSlider.gameObject.activeSelf == true ) {
			int sliderValue = (int)speedSlider.value;
			tempSpeed = (float)(sliderValue + 2) * 0.5f;
			PlayerPrefSettings.SetFloat("Speed_Multiplier", tempSpeed);
			PlayerPrefSettings.Save();
			ClickSliderCall();
			UpdateSpeedUI();
		}
	}
	
	public float Speed {
		get { return tempSpeed; }
		set { tempSpeed = value; }
	}
	
	public void QualityChange() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		// Stores the label text, not the dropdown index; UpdateUI later matches this string
		// against the option labels.
		Options.PreferredYoutubeQuality = youtubeQualityText.text;
	}
	
	void UpdateDifficultyUI() {
		difficultyText.text = GameModeKeys.GetDifficultyName(tempDifficulty);
		// Star count for the current product, lane and difficulty. Each of the three labels gets
		// the highlight colour only when its difficulty is selected.
		starText.text = ProductsTable.Instance.GetStars(productId, tempLane, tempDifficulty).ToString();
		basicText.color = ColorPicker.GetColor(ColorPickerIndex.G, (tempDifficulty == Difficulty.easy) ? ColorPickerIndex.B : ColorPickerIndex.A);
		normalText.color = ColorPicker.GetColor(ColorPickerIndex.G, (tempDifficulty == Difficulty.medium) ? ColorPickerIndex.B : ColorPickerIndex.A);
		expertText.color = ColorPicker.GetColor(ColorPickerIndex.G, (tempDifficulty == Difficulty.hard) ? ColorPickerIndex.B : ColorPickerIndex.A);
    }
	
	void UpdateSpeedUI() {
		// Example: speed 1.5 shows X1.5.
		speedText.text = "X" + tempSpeed;
	}
	
	void UpdatePlayButtonUI() {
		// The same lock check also guards PlayCall_Free, so a locked song both disables the button
		// and shows the required level text.
		bool locked = ProductLocker.IsLockedSong(productId, tempLane, tempDifficulty);
		PlayButton.interactable = !locked;
		playText.gameObject.SetActive(!locked);
		playLockedText.gameObject.SetActive(locked);
		playUnlockLVText.gameObject.SetActive(locked);
		lockImage.SetActive(locked);
		playUnlockLVText.text = Locale.Strings.PreGameDialog_level_required.Replace("XXXXX", ProductLocker.GetMinimumLevel(productId).ToString());
	}
	
	void UpdateRankAndTrophy() {
		Rank rank;
		// Rank comes from the out parameter of the cleared check; when it is Rank.None, both
		// images are hidden.
		bool clear = TrophyHelper.IsCleared( false, productId, tempLane, tempDifficulty, out rank );
		bool allCombo = TrophyHelper.IsAllCombo( false, productId, tempLane, tempDifficulty );
		bool allPerfect = TrophyHelper.IsAllPerfectOrThapster( false, productId, tempLane, tempDifficulty );

		if ( rank == Rank.None ) {
			rankImage.gameObject.SetActive(false);
			trophyImage.gameObject.SetActive(false);
		}
		else {
			rankImage.gameObject.SetActive(true);
			trophyImage.gameObject.SetActive(true);
			
			rankImage.sprite = GlobalManager.instance.GetSpriteManager().GetSprite("rank_" + rank.ToString());
			// The trophy shows the best result: all-perfect over all-combo over plain clear.
			if ( allPerfect ) {
				trophyImage.sprite = GlobalManager.instance.GetSpriteManager().GetSprite("trophyType_" + TrophyType.AllPerfect);
			}
			else if ( allCombo ) {
				trophyImage.sprite = GlobalManager.instance.GetSpriteManager().GetSprite("trophyType_" + TrophyType.AllCombo);
			}
			else {
				trophyImage.sprite = GlobalManager.instance.GetSpriteManager().GetSprite("trophyType_" + TrophyType.Clear);
			}
		}
	}

	/// <summary>
	/// Creates the dialog for a product; the returned object is also available through Instance
	/// until it closes.
	/// </summary>
	public static PreGameDialog_New Show(string productId, bool isThapsterMode, System.Action onclose = null, bool enableBackground = false, System.Action onStarting = null, Action<bool> onToggleCallback = null) {
		return _Instantiate( productId, isThapsterMode, onclose, enableBackground, onStarting );
	}

	static PreGameDialog_New _instance;
	public static PreGameDialog_New Instance {
		get {
			return _instance;
		}
	}

	/// <summary>
	/// Creates dialog.
	/// </summary>
	/// <param name="productId"></param>
	/// <param name="isThapsterMode"></param>
	/// <param name="onClosed"></param>
	/// <param name="enableBackground"></param>
	/// <returns></returns>
	static PreGameDialog_New _Instantiate(string productId, bool isThapsterMode, System.Action onClosed, bool enableBackground, System.Action onStarting) {
		
		// Only one dialog is kept through this path: an existing one is closed first, firing its
		// onClosed, before the new one is created.
		if ( _instance != null ) {
			_instance.Close();
			_instance = null;
		}

		_instance = GlobalManager.instance.CreatePreGameDialog_New();
		
		// Start reads productId, so these fields must be set before it runs; Unity calls Start
		// later, before the object's first Update.
		_instance.onClosed = onClosed;
		_instance.onStarting = onStarting;

		_instance.productId = productId;
		_instance.isThapsterMode = isThapsterMode;
		_instance.enableBackground = enableBackground;

		// The global flag is set here too, so it changes as soon as the dialog is requested.
		TheGame.IsThapsterMode = isThapsterMode;

		return _instance;
	}
	

	/// <summary>
	/// Clears the static instance, fires onClosed once and drops onStarting so neither can run
	/// again, then destroys the object. Restart nulls onClosed beforehand to skip the callback.
	/// </summary>
	void Close() {
		_instance = null;

		if ( onClosed != null ) {
			onClosed();
			onClosed = null;
		}

		if ( onStarting != null ) {
			onStarting = null;
		}

		Destroy(gameObject);
	}

    public void CloseVIPExpireDialog()
    {
        AnimateVIPExplireClose();
    }

    public void ItemShopCall()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonShop);

        // TestUpdateItems is handed to the shop as its callback and rebuilds the item list from
        // this dialog.
        ShopDialogNewUI.Show(EasyShopType.Items, TestUpdateItems);
    }

    public void VIPShopCall()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonShop);

        ShopDialogNewUI.Show(EasyShopType.VIP, TestUpdateItems);
    }

    public void ThemeShopCall()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonShop);

        ShopDialogNewUI.Show(EasyShopType.Skins, TestUpdateItems);
    }

    public void TestUpdateItems()
    {
        GetComponent<PreGameItemManager>().InitPreGameItem(this);
    }

	public void TryToWatchAds() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);

		// The theme song is muted only when a cached ad exists; ShowAdsCallback unmutes it.
		incentAdComponent.TryShowCachedVideo(ShowAdsCallback);
		// Mute.
		if ( incentAdComponent.HasCache ) {
			ThemeSong.Mute();
		}
	}

	/// <summary>
	/// Used by SpeedChange: choosing a speed by hand turns off the speed item in the item manager.
	/// </summary>
	public void ClickSliderCall() {
        GetComponent<PreGameItemManager>().unToggleSpeedItem();
	}

    /// <summary>
    /// Ends the ad session and unmutes, whatever the result. A reported success still counts as a
    /// failure when ShownTime is under 10. Failures log ViewFail and, with autoRetry, cache the
    /// next ad after 2 seconds. A real success sets PlayByWatchAds so DoPlayFree can reach its
    /// watch-ads branch, after the same mobile data warning that PlayCall_Free uses.
    /// </summary>
    public void ShowAdsCallback(bool adCachedOrShown, bool isIncentSuccess, AdNetworkType adNetworkType) {
		incentAdComponent.EndSession();
		
		// Unmute.
		ThemeSong.Unmute();
		
		if ( isIncentSuccess ) {
			// Ad was not watched long enough.
			if ( incentAdComponent.ShownTime() < 10d ) {
				incentAdComponent.IncentAdAnalytic("ViewFail", adNetworkType.ToString());
				if ( incentAdComponent.autoRetry ) {
					incentAdComponent.Invoke("CacheNextIncentAd", 2.0f);
				}
				return;
			}

			incentAdComponent.IncentAdAnalytic("ViewSuccess", adNetworkType.ToString());

			if ( ProductsTable.Instance.IsYouTubeVideoLevel(productId) && Alerts.TryAlert( AlertType.MobileDataCharge, delegate {
				MeldaniaAnalyticsTagManager.TrackEventMobileDataWarning();
				MeldaniaAnalyticsTagManager.TrackScreenMobileDataWarning();

				MsgBox.TwoOptions(Locale.Strings.warning, Locale.Strings.warning_streamingVideo, Locale.Strings.play, Locale.Strings.cancel, delegate {
					MeldaniaAnalyticsTagManager.TrackEventMobileDataWarningConfirm();

					TheGame.PlayByWatchAds = true;
					DoPlayFree();
				}, delegate {
					MeldaniaAnalyticsTagManager.TrackEventMobileDataWarningCancel();

					Alerts.ClearMemorizedSessionAlert(AlertType.MobileDataCharge);
				}, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
			} ) ) {
				return;
			}

            TheGame.PlayByWatchAds = true;
			DoPlayFree();
		}
		else {
			incentAdComponent.IncentAdAnalytic("ViewFail", adNetworkType.ToString());
			
			if ( incentAdComponent.autoRetry ) {
				incentAdComponent.Invoke("CacheNextIncentAd", 2.0f);
			}
		}
	}
    
    /// <summary>
    /// Called when the open animation finishes; the panel stays until OnClickBGTutorial hides it.
    /// </summary>
    void AnimateOpenDone() {
        if( tutorialPanel != null )
        {
            tutorialPanel.SetActive(true);
        }
	}
	
	void AnimateCloseDone() {
		MeldaniaAnalyticsTagManager.TrackEventPreGame("click back");
		Close();
	}

	void AnimateVIPExplireClose()
	{
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
		if ( VIPExpirePopupAnimator != null )
		{
			VIPExpirePopupAnimator.Play("Popup_Close");
		}
	}
	
	/// <summary>
	/// Hides the VIP expire popup and its holder after its close animation; the main dialog stays
	/// open.
	/// </summary>
	void AnimateVIPExplireCloseDone() {
		VIPExpirePopupAnimator.gameObject.SetActive(false);
		VIPExpire.SetActive (false);
	}


	bool isDestroyed;
	public void OnItemsScrollBarChanged(float value) {
	}

	public void OnThemeScrollBarChanged(float value) {}

	public void PlayDropdownSFX() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonTab);
	}

    public void OnClickBGTutorial()
    {
        if( tutorialPanel != null )
        {
            tutorialPanel.SetActive(false);
        }
    }
}
