/*
 * Runs first-launch region setup: unless a region was saved before, it resolves the server, scans
 * the region and game-variable tables, asks the server for the player's region, then shows a
 * dropdown of active regions with flags and terms until Confirm stores the choice. Update polls
 * the busy flag of each async step to advance the chain. Failures go through CreateUIErrorMessage,
 * which retries quietly once before showing a retry box; isShowError pauses Update while that box
 * is up.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

using SceneManager = UnityEngine.SceneManagement.SceneManager;

public class AppRegionSyncScreen : MonoBehaviour {
	string syncStatus;
	/// <summary>
	/// Each busy flag marks one step in flight; Update builds the region panel only once all three
	/// are false and fail is false.
	/// </summary>
	bool resolvingServer;
	bool syncingRequiredTables;
	bool syncingAppRegionId;
	bool fail;
	bool isShowError;

	public EventSystem eventSystem;
	public GameObject regionRoot;
	public Text regionText;
	public Text regionTitleText;
	public Image currentRegionFlag;
	public Text tosLabel;
	public Text tos;
	public GameObject tosReaderRoot;
	public GameObject regionPanelRoot;
	public GameObject loadingAnimation;
	public Dropdown regionDropdown;
	public Text loading_text;

	bool isSetupUIDone;
	bool addedRegionFlag;
	int autoRetry = 1;

	/// <summary>
	/// Fallback texts; UpdateLocalizedTexts replaces each with the selected region's attribute when
	/// that attribute exists.
	/// </summary>
	string RetryButton = "Retry";
	string ConnectionFailedTitle = "Connection error";
	string ConnectionFailedMessage  = "Server might be down or you may have internet problem.";
	string ErrorSupportMessage  = "If the problem still persist, please contact us at support.example";

	/// <summary>
	/// Region ids in the same order as the dropdown options, so index i of one matches index i of
	/// the other; SwapRegionIndex moves entries in both together.
	/// </summary>
	List<string> regionCodeList = new List<string>();



	private string TempSelectedRegionId { get; set; }
	private string TempSelectedLang { get; set; }

	void Awake() {

		// A saved region skips the whole sync, and disabling the component stops Update while the
		// next scene loads.
		if(AppRegionMeta.HasSavedSelectedAppRegionId) {
			// skip
			enabled = false;
			GoToNextScreen();
			return;
		}

		loadingAnimation.SetActive(true);
		regionPanelRoot.SetActive(false);
		tosReaderRoot.SetActive(false);

		TempSelectedRegionId = AppRegionMeta.SelectedAppRegionId;

		AppRegionMetaTable.Instance.Scan_Fail += SyncAppRegionTable_Fail;

		ResolveServer();
	}

	/// <summary>
	/// Inactive region ids are ignored; otherwise the selection and its DefaultLocale are taken and
	/// the panel redrawn.
	/// </summary>
	void OnSelectRegion(string regionId) {
		if(AppRegionMetaTable.Instance.IsRegionActive(regionId)) {
			TempSelectedRegionId = regionId;
			TempSelectedLang = AppRegionMetaTable.Instance.GetAppRegionMeta(TempSelectedRegionId)
				.GetAttribute("DefaultLocale");
			RefreshUI();
		}
	}

	void OnDestroy() {
		AppRegionMetaTable.Instance.Scan_Fail -= SyncAppRegionTable_Fail;
	}

	void GoToNextScreen() {
		SceneManager.LoadScene(typeof(SplashScreen2).Name);
	}

	void SyncAppRegionTable_Fail() {
		CreateUIErrorMessage(ConnectionFailedTitle+ " 903",ConnectionFailedMessage + "\n" + ErrorSupportMessage);
	}

	void CreateUIErrorMessage(string title, string message)
	{
		// The first failure anywhere restarts the chain silently; autoRetry is never refilled, so
		// every later failure shows the box and waits for the player's Retry.
		if (autoRetry > 0) {
			autoRetry--;
			RetrySync();
			return; 
		}
		isShowError = true;
		MsgBox.OneOption(title, message, RetryButton, delegate() {
			RetrySync();
		}, false, "wifioff", null, TextAlignment.Left, ThapsterAtlasId.Menu);
	}

	/// <summary>
	/// Clears every step flag and fail before restarting from server resolution, so Update does not
	/// act on state left by the failed attempt.
	/// </summary>
	void RetrySync()
	{
		isShowError = false;
		resolvingServer = false;
		syncingRequiredTables = false;
		syncingAppRegionId = false;
		fail = false;
		ResolveServer ();
	}

	void ResolveServer()
	{
		resolvingServer = true;
		syncStatus = "Looking for server...";
		ServerResolve.Start(OnHostFound, OnHostNotFound);
	}
	
	void OnHostFound() {
		resolvingServer = false;
		SyncRequiredTables();
	}
	
	void OnHostNotFound(string errMsg) {
		resolvingServer = false;
		fail = true;
		syncStatus = "Connection fail";
		CreateUIErrorMessage(ConnectionFailedTitle + " 904",ConnectionFailedMessage + "\n" + ErrorSupportMessage);
	}

	/// <summary>
	/// Both scans run together; Update waits until neither table reports a transaction before
	/// asking for the region id.
	/// </summary>
	void SyncRequiredTables() {
		syncStatus = "Please wait...";
		syncingRequiredTables = true;
		AppRegionMetaTable.Instance.Scan();
		GameVarsTable.Instance.Scan();
	}

	private bool Syncing() {
		if(syncingRequiredTables) {
			if(!AppRegionMetaTable.Instance.IsTransacitoning && !GameVarsTable.Instance.IsTransacitoning) {
				syncingRequiredTables = false;
				SyncAppRegionId();
			}
		} else if(syncingAppRegionId) {
			if(!AppRegionMetaSync.IsTransactioning) {
				if(string.IsNullOrEmpty(TempSelectedRegionId)) { // real connection error
					syncStatus = "Connection fail";
					CreateUIErrorMessage(ConnectionFailedTitle + " 906",ConnectionFailedMessage + "\n" + ErrorSupportMessage );
					fail = true;
				} else if(AppRegionMetaTable.Instance.GetAppRegionMeta(TempSelectedRegionId) == null) {
					// not found
					syncStatus = "Connection fail";
					CreateUIErrorMessage(ConnectionFailedTitle + " 907",ConnectionFailedMessage + "\n" + ErrorSupportMessage);
					fail = true;
				} else {
					TempSelectedLang = AppRegionMetaTable.Instance.GetAppRegionMeta(AppRegionMeta.DetectedAppRegionId)
						.GetAttribute("DefaultLocale");
					string[] regionBlocks = StringList.Decode(GameVarsTable.Instance.GetValue("RegionBlocks"));
					for(int i = 0; i < regionBlocks.Length; i++) {
						if(AppRegionMeta.DetectedAppRegionId.Equals(regionBlocks[i])) {
							syncStatus = null;
							syncingAppRegionId = false;
							MsgBox.OK("Information", Application.productName + " is not yet available in your region.\nPlease follow news and update at support.example",
							          QuitApplication, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
							return false;
						}
					}
					syncStatus = string.Empty;
					syncingAppRegionId = false;
					fail = false;
					List<string> regionCodeList = new List<string>();
					foreach(DdbItem item in AppRegionMetaTable.Instance.ddbTable.Items)
					{
						regionCodeList.Add(item.GetHashKey());
					}
					if(regionCodeList.Count == 0){
						CreateUIErrorMessage(ConnectionFailedTitle + " 901",ConnectionFailedMessage + "\n" + ErrorSupportMessage);
						return false;
					}
				}
			}
		}
		return true;
	}

	void Update() {

		if (isShowError)
			return;

		if(syncingRequiredTables) {
			if(!AppRegionMetaTable.Instance.IsTransacitoning && !GameVarsTable.Instance.IsTransacitoning) {
				syncingRequiredTables = false;
				SyncAppRegionId();
			}
		} else if(syncingAppRegionId) {
			// An empty selection after the region sync ends means no id came back (906); an id
			// missing from the scanned table gives 907.
			if(!AppRegionMetaSync.IsTransactioning) {
				if(string.IsNullOrEmpty(TempSelectedRegionId)) { // real connection error
					syncStatus = "Unable to obtain AppRegionId from server";
					CreateUIErrorMessage(ConnectionFailedTitle + " 906",ConnectionFailedMessage + "\n" + ErrorSupportMessage);
					fail = true;
				} else if(AppRegionMetaTable.Instance.GetAppRegionMeta(TempSelectedRegionId) == null) {
					// not found
					syncStatus = "Unable to find AppRegionMeta:" + TempSelectedRegionId + " from table";
					CreateUIErrorMessage(ConnectionFailedTitle + " 907",ConnectionFailedMessage + "\n" + ErrorSupportMessage);
					fail = true;
				} else {
					TempSelectedLang = AppRegionMetaTable.Instance.GetAppRegionMeta(AppRegionMeta.DetectedAppRegionId)
						.GetAttribute("DefaultLocale");
					// A detected region found in the decoded RegionBlocks list gets a message
					// whose only button quits the application.
					string[] regionBlocks = StringList.Decode(GameVarsTable.Instance.GetValue("RegionBlocks"));
					for(int i = 0; i < regionBlocks.Length; i++) {
						if(AppRegionMeta.DetectedAppRegionId.Equals(regionBlocks[i])) {
							syncStatus = null;
							syncingAppRegionId = false;
							MsgBox.OK("Information", Application.productName + " is not yet available in your region.\nPlease follow news and update at support.example",
							          QuitApplication, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
							return;
						}
					}
					syncStatus = null;
					syncingAppRegionId = false;
					List<string> regionCodeList = new List<string>();
					foreach(DdbItem item in AppRegionMetaTable.Instance.ddbTable.Items)
					{
						regionCodeList.Add(item.GetHashKey());
					}
					// A region table with no items counts as a connection failure (901).
					if(regionCodeList.Count == 0){
						CreateUIErrorMessage(ConnectionFailedTitle + " 901",ConnectionFailedMessage + "\n" + ErrorSupportMessage);
						return;
					}
				}
			}
		}

		// fail stays set until RetrySync clears it, so a failed chain never builds the region
		// panel.
		if(fail) {
			return;
		}

		if(resolvingServer || syncingRequiredTables || syncingAppRegionId) {
			return;
		}
		
		// First frame with every step done: fill the dropdown, swap the loading animation for the
		// region panel, and draw the current selection.
		if(!isSetupUIDone) {
			SetupRegionList();
			isSetupUIDone = true;
			loadingAnimation.SetActive(false);
			regionPanelRoot.SetActive(true);
			RefreshUI();
		}
	}

	/// <summary>
	/// Lists active regions only, noting the option index of TempSelectedRegionId, then moves that
	/// option first so the dropdown's value 0 shows it; e.g. A, B, C with B selected becomes B, A,
	/// C. addedRegionFlag is set in SetRegionData once an active region is seen, so a repeat call
	/// adds nothing.
	/// </summary>
	void SetupRegionList() {
		if (!addedRegionFlag) {
			List<Dropdown.OptionData> regionDataList = new List<Dropdown.OptionData> ();
			int counter = 0;
			int defaultOptionIndex = 0;
			foreach (DdbItem item in AppRegionMetaTable.Instance.ddbTable.Items) {
				Dropdown.OptionData data = SetRegionData (item.GetHashKey (), item.GetAttribute ("NameText"));
				if (data != null) {
					regionDataList.Add (data);
					regionCodeList.Add (item.GetHashKey ());
					if (item.GetHashKey () == TempSelectedRegionId) {
						defaultOptionIndex = counter;
					}
					counter++;
				}
			}
			SwapRegionIndex (regionDataList, regionCodeList, defaultOptionIndex);
			regionDropdown.AddOptions (regionDataList);
			regionDropdown.onValueChanged.AddListener ((int value) => {
				OnDropDownValueChange (regionDropdown);
			});
		}
	}

	/// <summary>
	/// Keeps the chosen region at index 0: the picked option and its id move to the front of both
	/// lists, the value resets to 0 and that first id is selected; from B, A, C, picking index 2
	/// gives C, B, A.
	/// </summary>
	void OnDropDownValueChange (Dropdown target) {
		PlayDropDownSFX ();
		SwapRegionIndex (target.options, regionCodeList, target.value);
		target.value = 0;
		OnSelectRegion (regionCodeList [0]);
	}

	/// <summary>
	/// Removes the entry at targetIndex from both lists and reinserts it at index 0, leaving the
	/// rest in order; the index must be valid for both lists.
	/// </summary>
	void SwapRegionIndex(List<Dropdown.OptionData> dropdownList, List<string> codeList, int targetIndex) {
		Dropdown.OptionData data = dropdownList [targetIndex];
		string id = codeList [targetIndex];
		dropdownList.RemoveAt (targetIndex);
		codeList.RemoveAt (targetIndex);
		dropdownList.Insert (0, data);
		codeList.Insert (0, id);
	}

	/// <summary>
	/// An active forceRegion bypasses the server lookup and the dropdown: it becomes both detected
	/// and selected region and the next scene loads at once.
	/// </summary>
	void SyncAppRegionId() {
		if(!String.IsNullOrEmpty(ThapsterConfig.Instance.forceRegion) && AppRegionMetaTable.Instance.IsRegionActive (ThapsterConfig.Instance.forceRegion)) {
			syncingAppRegionId = true;
			AppRegionMeta.DetectedAppRegionId = ThapsterConfig.Instance.forceRegion;
			AppRegionMeta.SelectedAppRegionId = ThapsterConfig.Instance.forceRegion;
			GoToNextScreen();
			return;
		}

		syncStatus = "Please wait...";
		syncingAppRegionId = true;
		AppRegionMetaSync.Sync(SyncAppRegionIdCallBack);
	}

	void SyncAppRegionIdCallBack (AppRegionMetaSyncResponse data)
	{
		if(data.error) {
			CreateUIErrorMessage(ConnectionFailedTitle + " 905" , ConnectionFailedMessage + "\n" + ErrorSupportMessage );
		}
		else {
			TempSelectedRegionId = data.appRegionId;
		}
	}

	void QuitApplication() {
		Application.Quit ();
	}

	/// <summary>
	/// Swaps the region panel for the terms reader, filled from the selected region's TOS attribute
	/// or left empty when that attribute is missing.
	/// </summary>
	public void OnClick_TOS() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		regionRoot.SetActive(false);
		tosReaderRoot.SetActive(true);
		tos.text = AppRegionMetaTable.Instance.GetAppRegionMeta(TempSelectedRegionId).GetAttribute("TOS") ?? string.Empty;
	}

	public void OnClick_TOSClose() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		regionRoot.SetActive(true);
		tos.text = string.Empty;
		tosReaderRoot.SetActive(false);
	}

	/// <summary>
	/// Redraws name, localized texts and flag for TempSelectedRegionId; the flag arrives by
	/// callback, so the image is enabled only once it loads.
	/// </summary>
	void RefreshUI () {
		DdbItem item = AppRegionMetaTable.Instance.GetAppRegionMeta(TempSelectedRegionId);
		regionText.text = item.GetAttribute("NameText");

		string[] locales = AppRegionMetaTable.Instance.GetAttributes(TempSelectedRegionId, "SupportedLocales");

		UpdateLocalizedTexts();

		FlagManager.LoadFlag (TempSelectedRegionId, FlagType.Regions, 0, delegate (string code, int index, Sprite sprite) {
				currentRegionFlag.sprite = sprite;
				currentRegionFlag.enabled = true;
			});
	}

	void UpdateLocalizedTexts() {
		DdbItem item = AppRegionMetaTable.Instance.GetAppRegionMeta(TempSelectedRegionId);
		if(item != null) {
			// Each text keeps its current value when the region lacks that attribute, so missing
			// entries fall back to the built-in defaults.
			tosLabel.text = item.GetAttribute("TOSLabel") ?? tosLabel.text;
			regionTitleText.text = item.GetAttribute("SelectRegionText") ?? regionTitleText.text;

			RetryButton = item.GetAttribute("RetryButton") ?? RetryButton;
			ConnectionFailedTitle = item.GetAttribute("ConnectionFailedTitle") ?? ConnectionFailedTitle;
			ConnectionFailedMessage = item.GetAttribute("ConnectionFailedMessage") ?? ConnectionFailedMessage;
			ErrorSupportMessage = item.GetAttribute("ErrorSupportMessage") ?? ErrorSupportMessage;
		}

	}

	/// <summary>
	/// Saves the selection, clears the active language setting, and loads the next scene when the
	/// 4.5-second fade ends.
	/// </summary>
	public void Confirm() {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
		AppRegionMeta.SelectedAppRegionId = TempSelectedRegionId;
		LocaleSetting.DeleteActiveLanguage();

		ScreenFader.FadeIn(4.5f, GoToNextScreen);
	}

	/// <summary>
	/// Returns null for inactive regions so callers skip them; the flag sprite is attached to the
	/// option later, whenever its callback fires.
	/// </summary>
	public Dropdown.OptionData SetRegionData (string id, string name) {
		if (!AppRegionMetaTable.Instance.IsRegionActive (id)) {
			return null;
		}

		addedRegionFlag = true;

		Dropdown.OptionData data = new Dropdown.OptionData (name);

		FlagManager.LoadFlag (id, FlagType.Regions, 0, delegate (string code, int index, Sprite sprite) {
			data.image = sprite;
		});

		return data;
	}

	public void PlayDropDownSFX () {
		GlobalManager.PlaySFX (SoundEffectManager.SFXLocation.ButtonTab);
	}
}
