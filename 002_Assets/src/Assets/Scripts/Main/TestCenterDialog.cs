/*
 * Debug dialog that shows client and server clock values. Its buttons reset server-side account
 * state (VIP time, daily login, incentive-ad VIP, theme inventory), trigger test ad placements and
 * wipe the local Unity Purchasing folder. A static instance field is set in Awake and cleared in
 * OnDestroy, and Show creates a dialog only while that field is empty. Server resets report their
 * response in a message box through static callbacks.
 */
using UnityEngine;
using System;

public class TestCenterDialog : MonoBehaviour
{
    public GameObject VIPReset;
    public GameObject incentAdsVIPReset;
    public GameObject incentAdsVIPForceCheckPoint;

	private static TestCenterDialog instance = null;
	public static void Show()
	{
		if (instance != null)
			return;
		instance = GlobalManager.instance.CreateTestCenterDialog();
	}

	void Awake()
	{
		// Lets the device back button close the dialog; OnDestroy unregisters the same method.
		HardwareBack.Register(CloseDialog, -1);
		instance = this;
	}
	void AnimationDone()
	{
	}

	void OnDestroy()
	{
		instance = null;
		HardwareBack.Unregister(CloseDialog);
	}
	
	private void ButtonExit()
	{
		// Exit is ignored while a database transaction is pending, the same guard the server reset
		// buttons use; the back button closes without this check.
		if (DatabaseHubWorker.HasTransaction)
			return;
		CloseDialog();
	}
	private void CloseDialog()
	{
		Destroy(gameObject);
	}


	/// <summary>
	/// Runs on every GUI event, so the time labels refresh while the dialog is open.
	/// </summary>
	void OnGUI()
	{
		GUILayout.Label("LocalDateTime : " + DateTimeLib.LocalDateTimeString);
		GUILayout.Label("UniveralDateTime : " + DateTimeLib.UniveralDateTimeString);
		GUILayout.Label("ServerUnixTime : " + DateTimeLib.ServerUnixTime);
		GUILayout.Label("ServerDateTime : " + DateTimeLib.ToDateTimeString(DateTimeLib.ServerDateTime));
		GUILayout.Label("ThapsterDateTime : " + DateTimeLib.ThapsterDateTimeString);
	}

	private static Action<ResponseBase> onVIPResetResponse = (r =>
	{
		if (r.ok)
		{
			MsgBox.OK("Success", "VIP time is now reset.");
		}
		else
		{
			MsgBox.OK("Fail", "Can't reset VIP time.\n" + r.errorMessage);     
		}
	});

    void ResetVIPButton()
    {
        if (DatabaseHubWorker.HasTransaction)
            return;
		VIPManagerInstance.Instance.ForceExpire(AccountPortal.CurrentAccountID, onVIPResetResponse);
    }

	private static Action<ResponseBase> onDailyLoginResetResponse = (r =>
	{
		if (r.ok)
		{
			// On success the player may restart, and the passed action clears the daily-login
			// cache first so the reset shows after relaunch.
			MsgBox.TwoOptions("Success", "Daily login is now reset.\n*Application restart is required to see the result*", "Restart Now", "Later", () =>
			{
                DailyLogInRecord.ClearCache();
				AppLaunch.Restart();
			});
		}
		else
		{
			MsgBox.OK("Fail", "Can't reset Daily login.\n" + r.errorMessage);     
		}
	});

    void ResetDailyLoginButton()
    {
        if (DatabaseHubWorker.HasTransaction)
            return;
		DailyLogIn.Reset(onDailyLoginResetResponse);
    }

	private static Action<ResponseBase> onIncentAdsVIPResetResponse = (r =>
	{
		if (r.ok)
		{
			MsgBox.OK("Success", "Incent Ads VIP is now reset.");          
		}
		else
		{
			MsgBox.OK("Fail", "Can't reset Incent Ads VIP.\n" + r.errorMessage);     
		}
	});

    void ResetIncentAdsVIPButton()
    {
        if (DatabaseHubWorker.HasTransaction)
            return;
		IncentAdsFreeVIP.ResetIncentAdsVIPButton(AccountPortal.CurrentAccountID, onIncentAdsVIPResetResponse);
    }

    /// <summary>
    /// Unlike the server resets above, this and the push-notification reset below skip the
    /// transaction guard and call no server.
    /// </summary>
    void ResetTimeNextLoop()
    {
        IncentAdsFreeVIP.ResetTimeNextLoop();
    }

    void ResetOneSignalButton()
    {
        PushNotiSettings.ResetClientData();
        MsgBox.OK("Success", "Reset Onesignal client data");
    }


    void TestVidAd()
    {
        ZendaToShowOption option = new ZendaToShowOption();
        option.ClientTargeting.VideoBehaviour = ZendaToVideoBehaviour.Skippable;
        ZendaToSession session = ZendaTo.Show("placement_001", option);
    }

    void TestImgAd()
    {
        ZendaToShowOption option = new ZendaToShowOption();
        option.ClientTargeting.VideoBehaviour = ZendaToVideoBehaviour.Skippable;
        ZendaToSession session = ZendaTo.Show("placement_002", option);
    }

	private static Action<ResponseBase> onThemeShopResetResponse = (r =>
	{
		if (r.ok)
		{
            // Uses the same restart offer as the daily-login reset, including its cache clear.
            MsgBox.TwoOptions("Success", "Theme inventory is now reset.\n *Application restart is required to see the result*", "Restart Now", "Later", () =>
            {
                DailyLogInRecord.ClearCache();
                AppLaunch.Restart();
            });
		}
		else
		{
			MsgBox.OK("Fail", "Can't reset theme inventory.\n" + r.errorMessage);     
		}
	});

    void ResetThemeShop()
    {
        if (DatabaseHubWorker.HasTransaction)
            return;
        ThemeShopManager.ResetThemeInventory(AccountPortal.CurrentAccountID, onThemeShopResetResponse);
    }

    void ClearIAPTransaction()
    {
        // Deletes persistentDataPath/Unity/UnityPurchasing recursively; the success box appears
        // even when the folder was absent.
        string purchasingPath = System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, "Unity"), "UnityPurchasing");
        if (System.IO.Directory.Exists(purchasingPath))
            System.IO.Directory.Delete(purchasingPath, true);
        MsgBox.OK("Success", "Clear already IAP transactions.\n");
    }
}
