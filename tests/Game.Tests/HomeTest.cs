/*
 * Base for tests that drive the game from launch to the home screen. The constructor starts the
 * game server if it isn't running, resets it, and appends each loaded scene's name to the scenes
 * list; Dispose unhooks that handler and logs out of Facebook. StartToHome chooses a region on the
 * region sync screen and waits for HomeScreen. Reaches, Wait, Box and Press poll Player.RunUntil
 * with fixed step budgets, so subclasses can wait for a scene, a condition or a message box.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// Tests that start as the user does: from the app's start to the home screen in the default region, against the
	// stand-in server.
	public abstract class HomeTest : EngineTest
	{
		protected readonly List<string> scenes = new List<string>();

		protected HomeTest()
		{
			if (!GameServer.IsRunning)
				GameServer.Start();
			// Reset runs on every construction, even when the server was already running, so each
			// test begins from the server's reset data.
			GameServer.Reset();
			Player.SceneLoaded += scenes.Add;
		}

		public override void Dispose()
		{
			Player.SceneLoaded -= scenes.Add;
			Facebook.Unity.FB.LogOut();
			base.Dispose();
		}

		protected void StartToHome(string region = "GLOBAL")
		{
			NewProcess();
			PlayerPrefSettings.WrapSetBool("Tutorial_FirstTime", false);
			Player.LoadScene("AppLaunch");
			Assert.True(Player.RunUntil(() => Object.FindObjectOfType<AppRegionSyncScreen>() != null && AppRegionMetaTable.Instance.GetAppRegionMeta(region) != null, 3000));
			Player.Run(60);
			AppRegionSyncScreen sync = Object.FindObjectOfType<AppRegionSyncScreen>();
			// OnSelectRegion is non-public, so it is called by reflection to select the region
			// before Confirm.
			typeof(AppRegionSyncScreen).GetMethod("OnSelectRegion", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sync, new object[] { region });
			sync.Confirm();
			Assert.True(Reaches("HomeScreen"));
			// Lets pending database work finish before the test body runs. The result isn't
			// asserted, so a timeout here does not fail the test.
			Player.RunUntil(() => !DatabaseHubWorker.HasTransaction, 600);
		}

		protected bool Reaches(string scene)
		{
			return Player.RunUntil(() => scenes.Contains(scene), 6000);
		}

		protected static void Wait(System.Func<bool> condition)
		{
			Assert.True(Player.RunUntil(condition, 1200));
		}

		protected static long ServerBalance(string type)
		{
			lock (GameServer.Gate)
				return Wallet.Balance(AccountPortal.CurrentAccountID, type);
		}

		protected static UIMsgBox Box()
		{
			// Takes the last box in the returned array that isn't flagged destroyed, or null when
			// there is none.
			return Object.FindObjectsOfType<UIMsgBox>().LastOrDefault(b => !b.isDestroyed);
		}

		// A tap on the message box's button.
		protected static void Press(int button)
		{
			Wait(() => Box() != null);
			// button indexes the box's MsgBoxItem children in hierarchy order; an index past their
			// count throws.
			UICamera.Click(Box().GetComponentsInChildren<MsgBoxItem>()[button].GetComponentInChildren<UIButtonMessage>().gameObject);
			Player.Run(1);
		}
	}
}
