/*
 * Drives app startup from the AppLaunch scene. Awake does one-time setup per process, reloads
 * tables and starts the flow. In release builds the flow is marked synced at once, and Update
 * loads the MenuLaunch scene when no database transaction is pending. Otherwise, after the host
 * resolves, Update steps through an app region table scan, an app region sync and an account sync
 * before that scene load, and OnGUI shows progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class AppLaunch : MonoBehaviour
{
	/// <summary>
	/// Static, so it survives the scene reloads done by Restart. Settings initialization and Launch
	/// run once per process, while table loading repeats on every Awake.
	/// </summary>
	private static bool isLaunched = false;
	
	#pragma warning disable 0219 // Ignore unused variable warnings
	public GlobalManager globalManager_prefab;
	public Font guiFont;
	
	public const bool isAdmin = false;
	public const bool isDevelopment = false;
	public const bool isEditor = false;
	public const bool isSandbox = false;
	public const bool isProduction = true;
	public const string ReleaseModeString = "Production";
	
	private bool fontSet = false;
	private bool synced = false;
	private string syncStatus;
	private bool nottrust = false;
	private static bool? isFirstLaunch;
	
	public static bool HasMenu{ get; private set; }
	
	public static bool IsRelease
	{
		get
		{
			return isProduction;
		}
	}
	
	public static void Restart()
	{
		UnloadAllBundles();
		MeldaniaAnalyticsTagManager.TrackEventAppRestart();
		TableBase.UnloadAll();
		ThemeSong.StopAndUnloadThemeSong();
		HomeScreenCross.doInitialize = true;
		HomeScreenCross.justLaunched = true;
		SceneManager.LoadScene(typeof(AppLaunch).Name);
	}
	
	public static void UnloadAllBundles()
	{
		GlobalManager.instance.menuAtlas = null;
				
		if(GlobalManager.instance.assetBundle != null)
		{
			// The keys are copied first because removing entries from the dictionary while
			// enumerating its Keys would throw. Unload(false) keeps the assets already loaded from
			// each bundle.
			List<string> keys = new List<string>(GlobalManager.instance.assetBundle.Keys);
	        foreach(string bundleName in keys)
	        {
				GlobalManager.instance.assetBundle[bundleName].Unload(false);
				GlobalManager.instance.assetBundle.Remove(bundleName);
			}
		}
	}
	
	public static void GoHomeAndSync()
	{
		// Does nothing when the HomeScreen scene is already loaded.
		if (Application.loadedLevelName == typeof(HomeScreen).Name)
			return;
		
		HomeScreenCross.doInitialize = true;
		HomeScreenCross.justLaunched = false;
		SceneManager.LoadScene(typeof(HomeScreen).Name);
	}
	
	void Awake()
	{
		if (IsRelease)
		{
			fontSet = true;
			ResourceHelper.Unload(ref guiFont);
		}
		
		if (!isLaunched)
		{
			ClientSettings.Initialize();
			ServerSettings.Initialize();
		}
		
		TheGame.Reset();
		TableBase.LoadAll();
		
		if (!isLaunched)
		{
			Launch();
			isLaunched = true;
		}
		
		StartGameFlow();
	}
	
	void OnGUI()
	{
		if (IsRelease)
			return;
		
		if (!fontSet)
		{
			if (guiFont != null)
				GUI.skin.font = guiFont;
			
			GUI.skin.verticalScrollbarThumb.fixedWidth = 30f;
			GUI.skin.verticalScrollbar.fixedWidth = 30f;
			
			fontSet = true;
			guiFont = null;
		}
		
		if (!synced)
		{
			GUILayout.Label(syncStatus);
		}
		else if (TableBase.IsAnyTableTransactioning)
		{
			GUILayout.Label("Updating..");
		}
		
		if (nottrust == true)
		{
			GUILayout.TextArea(ApplicationHelper.DeviceUniqueID);
		}
		
	}
	
	bool syncingAppRegionTable = false;
	bool syncingAppRegionId = false;
	void Update()
	{
		// A state machine polled each frame: it waits for the region table scan, then starts
		// AppRegionMetaSync, then waits for that to finish. If no region ID was detected, or the
		// selected one is missing from the table, the status is shown and the check repeats each
		// frame.
		if (syncingAppRegionTable)
		{
			if (!AppRegionMetaTable.Instance.IsTransacitoning)
			{
				syncingAppRegionTable = false;
				syncingAppRegionId = true;
				
				AppRegionMetaSync.Sync(null);
			}
		}
		else if (syncingAppRegionId)
		{
			if (!AppRegionMetaSync.IsTransactioning)
			{
				if (string.IsNullOrEmpty(AppRegionMeta.DetectedAppRegionId))
				{
					syncStatus = "Unable to obtain AppRegionId from server";
				}
				else
				{
					if (AppRegionMetaTable.Instance.GetAppRegionMeta(AppRegionMeta.SelectedAppRegionId) == null)
					{
						syncStatus = "Unable to find AppRegionMeta:" + AppRegionMeta.SelectedAppRegionId + " from table";
					}
					else
					{
						syncingAppRegionId = false;
						LocaleSetting.Init(AppRegionMeta.SelectedAppRegionId, null);
						SyncAccount();
					}
				}
			}
		}
		else
		{
			if (fontSet && synced && !HasMenu && !DatabaseHubWorker.HasTransaction)
			{
				SceneManager.LoadScene("MenuLaunch");
			}
		}
	}
	
	public static bool IsFirstLaunch
	{
		get
		{
			// Caches the answer for the process. The first read also stores Launched as true, so
			// only the first process run ever sees true, and later reads in that run return the
			// same value.
			if (isFirstLaunch != null)
				return (bool) isFirstLaunch;
			
			bool hasLaunched = PlayerPrefSettings.WrapGetBool("Launched", false);
			isFirstLaunch = !hasLaunched;
			PlayerPrefSettings.WrapSetBool("Launched", true);
			
			return (bool) isFirstLaunch;
		}
	}
	
	void Launch()
	{
		Application.targetFrameRate = 60;
		
		// The GlobalManager instance is renamed to its type name, and the prefab reference is
		// dropped.
		GlobalManager GM = (GlobalManager) GameObject.Instantiate(globalManager_prefab);
		GM.name = typeof(GlobalManager).Name;
		globalManager_prefab = null;
		
		AccountPortal.UpdateMeldaniaAnalyticsUserInfo();
		
		MeldaniaAnalyticsTagManager.TrackEventAppLaunch();
	}
	
	void StartGameFlow()
	{
		bool loading = false;
		
#pragma warning restore 0219
		int appDataAge = 0;
		
		HasMenu = (appDataAge > 1);
		
		if (loading)
			 return;
		
		if (!IsRelease)
		{
			syncStatus = "Connecting..";
			synced = false;
			ServerResolve.Start(OnHostFound, OnHostNotFound);
		}
		else
		{
			synced = true;
		}
	}
	
	void OnHostFound()
	{
		CheckTrustedDevice(
		() => {
			SyncAppRegionMeta();
		},
		() => {
			nottrust = true;
		});
	}
	
	void OnHostNotFound(string errorMessage)
	{
		syncStatus = "Unable to connect to server : "+errorMessage;
	}
	
	private void SyncAppRegionMeta()
	{
		syncingAppRegionTable = true;
		AppRegionMetaTable.Instance.Scan();
	}
	
	private void SyncAccount()
	{
		AccountSync.Sync(true,
		(r2) =>
		{
			// Only an ok reply marks the flow synced. An error shows a failure status, and Update
			// keeps waiting instead of loading the menu.
			if (r2.ok)
			{
				synced = true;
				syncStatus = null;
			}
			else if (r2.error)
			{
				syncStatus = "Unable to connect to server";
			}
		});
	}
	
	void CheckTrustedDevice(System.Action onTrust, System.Action onNotTrust)
	{
		// NOTE: bypass trust check
		if (onTrust != null)
			onTrust();
	}
}
