/*
 * Runs the startup patch screen. It asks the patch fallback server whether patching is enabled,
 * opens one download session each for the skin and locale spaces, and polls every frame until
 * every session reaches SuccessInitialize. Downloaded "bundle" files replace entries in the global
 * asset bundle dictionary, and the locale bundle's LocaleStrings are mapped onto the region's
 * supported locales. Failures go through DownloadFailCallback to retry, skip or quit dialogs.
 * After all sessions initialize, Update finalizes once, reloads locale settings and starts a sync
 * whose completion plays a welcome or tutorial animation and then loads the next scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PatchScreen : MonoBehaviour
{
	/// <summary>
	/// Set only by the Skip button of ErrorSkipableOption; Update then forces every skippable
	/// session to success.
	/// </summary>
	bool isSkipAllowed = false;
	/// <summary>
	/// Keyed by space name and holding at most one session per space, because Patch ignores keys
	/// already present; the progress, counter and completion checks all iterate it.
	/// </summary>
	Dictionary<string, PatchSession> sessions = new Dictionary<string, PatchSession>();
	bool isPatchEnable = false;
	/// <summary>
	/// Gates the finalize check in Update; DownloadFailCallback clears it, and retry, skip or an
	/// auto-accepted failure set it again.
	/// </summary>
	bool isPatchStart = false;
	/// <summary>
	/// Blocks a second dialog while one is open; CheckPatchStatus and RetrySessions reset it.
	/// </summary>
	bool isErrorShown = false;
	/// <summary>
	/// Sessions that failed while skipping was permitted; StartPatch empties it on each attempt.
	/// </summary>
	List<PatchSession> skipableSessions = new List<PatchSession>();
	bool isPatchFail = false;
	bool isAtlasReady;
	bool isFromServer;
	/// <summary>
	/// Makes the finalize-and-sync block in Update run only once.
	/// </summary>
	private bool isPatchFinish;

	string ConnectionFailedTitle = "Connection error";
	string PatchFailedTitle = "Patch error";
	string ConnectionFailedMessage = "Server might be down or you may have internet problem.";
	string PatchFailedMessage = "Not enough space, Please secure empty space on your device.";
	string PatchForceQuitMessage = "Due to some unexpected problems, please quit and try again.";
	string ErrorSupportMessage = "If the problem still persist, please contact us at Facebook.com/Brivotra";
	string SkipButton = "Skip";
	string RetryButton = "Retry";
	string QuitButton = "Quit";
	string PatchDownloadingMessage = "Patch Downloading";
	string PatchConnectingMessage = "Connecting";

	/// <summary>
	/// Appended to dialog titles so each error path shows a distinct code.
	/// </summary>
	string error951 = " 951";
	string error952 = " 952";
	string error953 = " 953";
	string error954 = " 954";
	string error955 = " 955";

	/// <summary>
	/// Read from the active region in Awake; if either is empty, StartPatch shows the force-quit
	/// dialog.
	/// </summary>
	string skinSpace ;
	string localeSpace;
	[HideInInspector]
	public RawImage progressWave;
	[HideInInspector]
	public RawImage progressWaveBack;

	public Animator logoPopup;
	public Animator controller;
	public Text statusText;
	public RawImage logoBackground;
	public ThapsterPatchRawImageReplacer bgImageReplacer;
	public ThapsterPatchRawImageReplacer logoImageReplacer;
	public Texture tutorialTexture;
	/// <summary>
	/// Latches PatchProgress at 1 once the total reaches 1, so the bar cannot fall back afterwards.
	/// </summary>
	bool successOnce = false;
	float time;
	float updateMinTime;
	GlobalSync globalSync;

	private static Action aos;

	void AnimateWave(float progress)
	{
		// The animator receives the raw progress, while the two wave textures scroll horizontally
		// at 0.15 and 0.25 UV per second and wrap to 0 once x passes 0.5.
		controller.SetFloat("Progress", progress);
		if (progress < 0.1f)
		{
			progress = 0.1f;
		}

		// At 60 fps, deltaTime is about 0.0167, so this wave moves about 0.0025 per frame and
		// wraps after roughly 3.3 seconds.
		float ro = progressWave.uvRect.x + Time.deltaTime * 0.15f;
		if (progressWave.uvRect.x > 0.5)
		{
			ro = 0;
		}
		progressWave.uvRect = new Rect(ro, progressWave.uvRect.y, progressWave.uvRect.width, progressWave.uvRect.height);

		float ro2 = progressWaveBack.uvRect.x + Time.deltaTime * 0.25f;
		if (progressWaveBack.uvRect.x > 0.5)
		{
			ro2 = 0;
		}
		progressWaveBack.uvRect = new Rect(ro2, progressWaveBack.uvRect.y, progressWaveBack.uvRect.width, progressWaveBack.uvRect.height);
	}

	void Awake()
	{
		skinSpace = AppRegionMeta.Active.skinPatchSpaceName;
		localeSpace = AppRegionMeta.Active.localePatchSpaceName;
	}

	void Start()
	{
		AppRegionMeta regionMeta = AppRegionMeta.Active;
		if (regionMeta != null)
		{
            // Each call passes the current English default as the fallback for a missing region
            // attribute.
            ConnectionFailedTitle = regionMeta.GetAttribute("ConnectionFailedTitle", ConnectionFailedTitle);
            ConnectionFailedMessage = regionMeta.GetAttribute("ConnectionFailedMessage", ConnectionFailedMessage);
            PatchFailedTitle = regionMeta.GetAttribute("PatchFailedTitle", PatchFailedTitle);
            PatchFailedMessage = regionMeta.GetAttribute("PatchFailedMessage", PatchFailedMessage);
            PatchForceQuitMessage = regionMeta.GetAttribute("PatchForceQuitMessage", PatchForceQuitMessage);
            SkipButton = regionMeta.GetAttribute("SkipButton", SkipButton);
            RetryButton = regionMeta.GetAttribute("RetryButton", RetryButton);
            QuitButton = regionMeta.GetAttribute("QuitButton", QuitButton);
            ErrorSupportMessage = regionMeta.GetAttribute("ErrorSupportMessage", ErrorSupportMessage);
            PatchDownloadingMessage = regionMeta.GetAttribute("PatchDownloadingText", PatchDownloadingMessage);
            PatchConnectingMessage = regionMeta.GetAttribute("ConnectingText", PatchConnectingMessage);
        }

		CheckPatchStatus();
	}
	void Update()
	{
		// Requires that the patch was started, that every session is initialized, and that nothing
		// has finalized yet.
		if (isPatchStart && IsPatchInitSuccess() && !isPatchFinish)
		{
			FinalizePatch();

			// Reinitializes the locale so strings from the freshly patched locale bundle apply
			// before the sync begins.
			LocaleSetting.DeleteActiveLanguage();
			LocaleSetting.Init(AppRegionMeta.Active.appRegionId, LocaleSetting.SelectedLanguage);

			SyncStart();
		}

		UpdateProgressBar();

		// On skip, this marks every skippable session successful, so the completion check in
		// Update can pass on the next frame; isPatchStart is restored because the failure cleared
		// it.
		if (isSkipAllowed && skipableSessions.Count > 0)
		{
			isPatchStart = true;

			foreach (PatchSession session in skipableSessions)
			{
				if (session.State != PatchDownloadState.SuccessInitialize)
				{
					session.State = PatchDownloadState.SuccessInitialize;
					session.Result = PatchDownloadResult.Success;
				}
			}
		}
    }
	void StartPatch()
	{
		// Sessions that already exist are not restarted, because Patch ignores keys already
		// present; RetrySessions removes only the unfinished ones first.
		skipableSessions.Clear();

		if (string.IsNullOrEmpty(skinSpace) || string.IsNullOrEmpty(localeSpace))
		{
			ErrorForceQuitOption(PatchFailedTitle + error955, PatchForceQuitMessage + "\n" + ErrorSupportMessage);
			return;
		}

		// Both failure callbacks pass isCurrentSkip as true, so either space's failure may be
		// skipped or auto-accepted.
		Patch(skinSpace, DownloadSkinCallback, (job) => DownloadFailCallback(job, skinSpace, true));
		Patch(localeSpace, DownloadLocaleCallback, (job) => DownloadFailCallback(job, localeSpace, true));
	}
	void Patch(string spaceName, System.Action<IOJob> finishCallback, System.Action<IOJob> failCallback)
	{
		if (string.IsNullOrEmpty(spaceName)) return;

		if (!sessions.ContainsKey(spaceName))
		{
			sessions.Add(spaceName, PatchFallbackServer.Instance.StartSession(spaceName, finishCallback, failCallback, string.Empty, string.Empty));
		}
	}
	void SkipPatch()
	{
		// Patching is disabled, so this loads the GlobalSyncScreen scene by its type name.
		SceneManager.LoadScene(typeof(GlobalSyncScreen).Name);
	}

	void CheckPatchStatus()
	{
		isErrorShown = false;
		isPatchStart = true;

		// Enabled clears the server's sessions and starts patching, and disabled skips ahead. An
		// error opens a retry dialog, and because isPatchEnable is still false, that retry comes
		// back here.
		PatchFallbackServer.Instance.IsEnabled((isEnabled) =>
		{
			if (isEnabled)
			{
				isPatchEnable = true;
				PatchFallbackServer.Instance.RemoveAllSession();
				StartPatch();
			}
			else
			{
				SkipPatch();
			}
		},
			(errorMessage) =>
			{
				ErrorRetryOption(ConnectionFailedTitle + error951, ConnectionFailedMessage + "\n" + ErrorSupportMessage);
			});
	}
	void FinalizePatch()
	{
		isPatchFinish = true;
		ClearSessions();
	}
	void ClearSessions()
	{
		// Removes only the server-side sessions; the local dictionary keeps them, and
		// isPatchFinish prevents a second finalize.
		PatchFallbackServer.Instance.RemoveSession(skinSpace);
		PatchFallbackServer.Instance.RemoveSession(localeSpace);
	}

	void DownloadSkinCallback(IOJob downloadJob)
	{
		// A null or failed job counts as a failure of the skin space.
		if (downloadJob == null || downloadJob.IsDoneFailure)
		{
			DownloadFailCallback(downloadJob, skinSpace, true);
			return;
		}

		bool Success = PatchFallbackServer.Instance.InitializingData(skinSpace,
		(initJobBatch) =>
		{
			foreach (IOJob job in initJobBatch)
			{
				WWW www = job.Asset as WWW;

				// Takes the path after "Patch/<space>/", whose first segment is the bundle key;
				// for example, ".../Patch/S/menu/bundle" gives "menu/bundle" and the key "menu".
				string rawRemoteUrl = "Patch/" + sessions[skinSpace].spaceName + "/";
				string fileRemoteUrl = www.url.Substring(www.url.IndexOf(rawRemoteUrl) + rawRemoteUrl.Length);
				string[] fileRemoteUrlSplit = fileRemoteUrl.Split('/');

				// Only files named exactly "bundle" are loaded. An older bundle with the same key
				// is unloaded together with its objects and then removed, so that Add does not
				// throw on a duplicate key.
				if (Path.GetFileName(www.url) == "bundle")
				{
					AssetBundle ab;
					if (GlobalManager.instance.assetBundle.TryGetValue(fileRemoteUrlSplit[0], out ab))
					{
						ab.Unload(true);
						GlobalManager.instance.assetBundle.Remove(fileRemoteUrlSplit[0]);
					}
                    // Skin bundles are registered only when their lower-cased name appears in
                    // BundleList.
                    if (ThapsterPatchConfig.BundleList.Contains(fileRemoteUrlSplit[0].ToLower()))
					{
						GlobalManager.instance.assetBundle.Add(fileRemoteUrlSplit[0], www.assetBundle);
					}
				}

			}
		});

	}

	void DownloadLocaleCallback(IOJob downloadJob)
	{
		if (downloadJob.IsDoneFailure)
		{
			DownloadFailCallback(downloadJob, localeSpace, true);
			return;
		}

		bool Success = PatchFallbackServer.Instance.InitializingData(localeSpace,
		(initJobBatch) =>
		{
			foreach (IOJob job in initJobBatch)
			{
				WWW www = job.Asset as WWW;

				string rawRemoteUrl = "Patch/" + sessions[localeSpace].spaceName + "/";
				string fileRemoteUrl = www.url.Substring(www.url.IndexOf(rawRemoteUrl) + rawRemoteUrl.Length);
				string[] fileRemoteUrlSplit = fileRemoteUrl.Split('/');

				if (Path.GetFileName(www.url) == "bundle")
				{
					AssetBundle ab;
					if (GlobalManager.instance.assetBundle.TryGetValue(fileRemoteUrlSplit[0], out ab))
					{
						ab.Unload(true);
						GlobalManager.instance.assetBundle.Remove(fileRemoteUrlSplit[0]);
					}
					// Unlike the skin path, every locale bundle is registered without a list
					// check.
					GlobalManager.instance.assetBundle.Add(fileRemoteUrlSplit[0], www.assetBundle);
				}
			}

			AssetBundle patch_langauge_Asset = null;
			// If the locale bundle key is absent, the current locale strings are left unchanged.
			if (GlobalManager.instance.assetBundle.TryGetValue(ThapsterPatchConfig.BUNDLE_LOCALE, out patch_langauge_Asset))
			{
				string[] supportedLocales = AppRegionMeta.Active.GetAttributes("SupportedLocales");

				GameObject[] locales = patch_langauge_Asset.LoadAllAssets<GameObject>();
				// Index-aligned with SupportedLocales, so a locale missing from the bundle leaves
				// a null entry; for example, supported {"a","b"} with only "a" present gives
				// [aStrings, null].
				LocaleStrings[] patchLocale = new LocaleStrings[supportedLocales.Length];

				Dictionary<string, LocaleStrings> localeDic = new Dictionary<string, LocaleStrings>();
				foreach (GameObject go in locales)
				{
					LocaleStrings localeStrings = go.GetComponent<LocaleStrings>();
					if (localeStrings != null)
					{
						// A repeated languageCode in the bundle makes Dictionary.Add throw.
						localeDic.Add(localeStrings.languageCode, localeStrings);
					}
				}

				for (int i = 0; i < supportedLocales.Length; i++)
				{
					LocaleStrings localeString = new LocaleStrings();
					if (localeDic.TryGetValue(supportedLocales[i], out localeString))
					{
						patchLocale[i] = localeString;
					}
				}

				LocaleSetting.SetLocaleStrings(patchLocale);
			}
		});
	}

	void DownloadFailCallback(IOJob downloadJob, string spaceName, bool isCurrentSkip)
	{
		// Cleared so Update cannot finalize while the failure is being handled.
		isPatchStart = false;

		// A space without a session counts as nothing to patch, so patching may proceed.
		if (sessions.ContainsKey(spaceName))
		{
			if (isCurrentSkip)
			{
				skipableSessions.Add(sessions[spaceName]);
			}

			// Only the Fail state opens a dialog or auto-accepts; any other state just records the
			// session as skippable.
			if (sessions[spaceName].State == PatchDownloadState.Fail)
			{
				// A full disk always offers a retry, whether or not skipping is permitted.
				if (sessions[spaceName].Result == PatchDownloadResult.Fail_DiskFull)
				{
					ErrorRetryOption(PatchFailedTitle + error954, PatchFailedMessage + "\n" + ErrorSupportMessage);

					return;
				}
				else if (sessions[spaceName].Result == PatchDownloadResult.Fail_PatchSpaceUnavailable || sessions[spaceName].Result == PatchDownloadResult.Fail_PatchDataEmpty)
				{
					if (isCurrentSkip)
					{
						isPatchStart = true;
						sessions[spaceName].State = PatchDownloadState.SuccessInitialize;
						sessions[spaceName].Result = PatchDownloadResult.Success;
					}
					else
					{
						ErrorRetryOption(ConnectionFailedTitle + error952, ConnectionFailedMessage + "\n" + ErrorSupportMessage);
					}
					return;
				}
				else if (sessions[spaceName].Result == PatchDownloadResult.Fail_IncorrectHashkey || sessions[spaceName].Result == PatchDownloadResult.Fail_IncorrectManifest)
				{
					if (isCurrentSkip)
					{
						ErrorSkipableOption(ConnectionFailedTitle + error953, ConnectionFailedMessage + "\n" + ErrorSupportMessage);
					}
					else
					{
						ErrorForceQuitOption(ConnectionFailedTitle + error953, ConnectionFailedMessage + "\n" + ErrorSupportMessage);
					}
					return;
				}
				else
				{
					ErrorRetryOption(ConnectionFailedTitle + error951, ConnectionFailedMessage + "\n" + ErrorSupportMessage);
					return;
				}
			}
		}
		else
		{
			isPatchStart = true;
		}
	}

	bool IsPatchInitSuccess()
	{
		// An empty dictionary returns false, so Update cannot finalize before any session exists.
		if (sessions.Count > 0)
		{
			foreach (KeyValuePair<string, PatchSession> session in sessions)
			{
				if (session.Value.State != PatchDownloadState.SuccessInitialize)
				{
					return false;
				}
			}
			return true;
		}

		return false;
	}
	void RetrySessions()
	{
		isErrorShown = false;
		isPatchStart = true;

		// Removes only unfinished sessions, from both the server and the dictionary, so StartPatch
		// recreates them while finished ones stay.
		if (sessions.ContainsKey(skinSpace) && sessions[skinSpace].State != PatchDownloadState.SuccessInitialize)
		{
			PatchFallbackServer.Instance.RemoveSession(skinSpace);
			sessions.Remove(skinSpace);
		}
		if (sessions.ContainsKey(localeSpace) && sessions[localeSpace].State != PatchDownloadState.SuccessInitialize)
		{
			PatchFallbackServer.Instance.RemoveSession(localeSpace);
			sessions.Remove(localeSpace);
		}

		// isPatchEnable means the enabled check already passed, so only the downloads are
		// restarted.
		if (isPatchEnable)
		{
			StartPatch();
		}
		else
		{
			CheckPatchStatus();
		}
	}
	float PatchProgress()
	{
		if (successOnce)
		{
			return 1.0f;
		}

		if (sessions.Count > 0)
		{
			float progress = 0;
			foreach (KeyValuePair<string, PatchSession> session in sessions)
			{
				// A pending session contributes its batch progress divided by the session count,
				// and a successful one contributes its full share; for example, one success plus
				// one at 0.4 gives 0.5 + 0.2 = 0.7.
				if (session.Value.downloadJobBatch != null && session.Value.Result != PatchDownloadResult.Success)
				{
					progress += session.Value.downloadJobBatch.Progress / sessions.Count;
				}
				else if (session.Value.Result == PatchDownloadResult.Success)
				{
					progress += (1.0f * (1.0f / (float)sessions.Count));
				}
			}

			if (!successOnce && progress >= 1.0f)
				successOnce = true;

			return progress;
		}

		return 0;
	}
	/// <summary>
	/// True if any session is in the given state.
	/// </summary>
	bool IsPatchEqualState(PatchDownloadState state)
	{
		if (sessions.Count > 0)
		{
			foreach (KeyValuePair<string, PatchSession> session in sessions)
			{
				if (session.Value.State == state)
				{
					return true;
				}
			}
			return false;
		}

		return false;
	}
	string PatchFileAmount()
	{
		int success = 0;
		if (sessions.Count > 0)
		{
			int all = sessions.Count;
			foreach (KeyValuePair<string, PatchSession> session in sessions)
			{
				if (session.Value.Result == PatchDownloadResult.Success)
				{
					success++;
				}
			}

			// For example, one of two successful gives "[1/2] ".
			return "[" + success + "/" + all + "] ";
		}

		return string.Empty;
	}

	void UpdateProgressBar()
	{
		// Latches once any session reaches CheckPatchFromServer, which switches the status text
		// from connecting to downloading.
		if (!isFromServer && IsPatchEqualState(PatchDownloadState.CheckPatchFromServer))
		{
			isFromServer = true;
		}

		float connectPatchProgress = 0f;
		if (globalSync != null && ApplicationHelper.ShouldContactServer && globalSync.IsConnecting)
		{
			connectPatchProgress = globalSync.Progress();
		}

		// time grows by 1.5 per second, and time % 3 truncates to 0, 1 or 2, so the text shows 1
		// to 3 dots in a two-second cycle.
		time += Time.deltaTime * 1.5f;
		int ellapsedTime = (int)(time % 3);

		if (sessions.Count > 0 && isFromServer && !isPatchFinish)
		{
			statusText.text = PatchDownloadingMessage;

			statusText.text = PatchFileAmount() + statusText.text;
		}
		else
		{
			statusText.text = PatchConnectingMessage;
		}

		for (int i = 0; i <= ellapsedTime; i++)
		{
			statusText.text += ".";
		}

		// Patch progress fills the first half of the bar and sync progress the second; for
		// example, patch 1.0 and sync 0.4 give 0.7.
		AnimateWave(((PatchProgress() / 2) + (connectPatchProgress / 2)));
	}

	void ErrorRetryOption(string topic, string message)
	{
		if (!isErrorShown)
		{
			isErrorShown = true;
			// Retry calls RetrySessions, which resets isErrorShown so that later errors can show
			// again.
			MsgBox.OneOption(topic, message, RetryButton, () => RetrySessions(), false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
		}
	}
	void ErrorSkipableOption(string topic, string message)
	{
		if (!isErrorShown)
		{
			isErrorShown = true;
			// Skip only sets isSkipAllowed; Update then performs the actual skip.
			MsgBox.TwoOptions(topic, message, RetryButton, SkipButton, () => RetrySessions(), () => isSkipAllowed = true, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
		}
	}

	void ErrorForceQuitOption(string topic, string message)
	{
		if (!isErrorShown)
		{
			isErrorShown = true;
			MsgBox.OneOption(topic, message, QuitButton,
			() =>
			{
                // Clears the saved region selection before quitting.
                AppRegionMeta.DeleteSavedSelectedAppRegionIdWithoutRestart();
                Application.Quit();
			},
			false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
		}
	}

	void SyncStart()
	{
		PushNotificationService.InitService();

		AdNetwork.InitAdNetworks();

		// The GlobalSync component is created only when contacting the server is allowed, and its
		// progress also drives the second half of the bar.
		if (ApplicationHelper.ShouldContactServer)
		{
			globalSync = gameObject.AddComponent<GlobalSync>();
			globalSync.Sync(GlobalSyncDone);
		}
		else
		{
			GlobalSyncDone();
		}
	}

	void GlobalSyncDone()
	{
		// The player counts as returning when the tutorial achievement is completed for the
		// current account or the anonymous one, when the achievements table marks it, or when the
		// first-time preference (default true) is false.
		if (AchievementCompleteDialogNewUI.GetAchievementCompleted("Tutorial_BasicGamePlay", "Tutorial_BasicGamePlay", AccountPortal.CurrentAccountID)
			|| AchievementCompleteDialogNewUI.GetAchievementCompleted("Tutorial_BasicGamePlay", "Tutorial_BasicGamePlay", "Anonymous")
			|| AccountAchievementsTable.Instance.IsCompleted("Tutorial_BasicGamePlay")
			|| PlayerPrefSettings.WrapGetBool("Tutorial_FirstTime", true) == false)
		{
			bgImageReplacer.enabled = true;
			logoImageReplacer.enabled = true;
			logoPopup.enabled = true;
			logoPopup.SetBool("Welcome", true);
			statusText.gameObject.SetActive(false);
			// The 2.5-second delay lets the welcome animation play before the scene changes.
			Invoke("GoToHomeScreen", 2.5f);
		}
		else
		{
			logoBackground.texture = tutorialTexture;
			bgImageReplacer.enabled = true;
			logoImageReplacer.enabled = true;
			logoPopup.enabled = true;
			logoPopup.SetBool("Tutorial", true);
			statusText.gameObject.SetActive(false);
			// Clearing the first-time flag sends the next launch down the home-screen path.
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			Invoke("GoToTutorialScreen", 2.5f);
		}
	}

	void GoToHomeScreen()
	{
		SceneManager.LoadScene(typeof(HomeScreen).Name);
	}

	void GoToTutorialScreen()
	{
		TutorialScreenLauncher.Load();
    }
}
