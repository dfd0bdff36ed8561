/*
 * Runs the start's data layer against a local game server in a fresh process state per test. The
 * server counts the scripts it handles, and the tests use those counts to prove when tables are or
 * are not scanned again. Some tests swap in a raw HttpListener that fails or answers falsely, then
 * check that AccountSync reports the error and keeps the current account. Other tests check that
 * table caches survive a relaunch and that a tampered saved option falls back to its default.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	// The data layer of the start against the stand-in server: account sync, table scans and their caches, the
	// signed answers, the saved settings' tamper check, and the sync of a start that skipped the region choice.
	public class CoreDataTests : EngineTest
	{
		/// <summary>
		/// Collects every script name the server reports handled. It is locked because the server's
		/// Handled event may come from another thread than the test.
		/// </summary>
		readonly List<string> handled = new List<string>();

		public CoreDataTests()
		{
			// a fresh process: nothing launched, no table loaded, no server resolved, no locale
			NewProcess();
			// Clearing Locale.Strings by reflection lets a test check that the start sets the
			// locale again.
			typeof(Locale).GetProperty("Strings").SetValue(null, null);
			ServerSettings.ResolvedServerEndPoint[0] = ServerSettings.ResolvedServerEndPoint[1] = null;
			if (!GameServer.IsRunning)
				GameServer.Start();
			// Reset clears the server's data between tests, while the running server is reused.
			GameServer.Reset();
			// The handler is removed again in Dispose, so a later test's server events never reach
			// this instance's list.
			GameServer.Handled += OnHandled;
		}

		public override void Dispose()
		{
			GameServer.Handled -= OnHandled;
			base.Dispose();
		}

		void OnHandled(string script)
		{
			lock (handled)
				handled.Add(script);
		}

		int Requests(string script)
		{
			lock (handled)
				return handled.FindAll(s => s == script).Count;
		}

		static void Launch()
		{
			Player.LoadScene(typeof(AppLaunch).Name);
			Assert.True(Player.RunUntil(() => GlobalManager.instance != null, 10));
		}

		static AccountSyncResponse Sync()
		{
			AccountSyncResponse response = null;
			AccountSync.Sync(true, r => response = r);
			// Sync is asynchronous; the wait allows up to 3000 frames for its callback.
			Assert.True(Player.RunUntil(() => response != null, 3000));
			return response;
		}

		[Fact]
		public void AccountSyncFillsTheAccountAndRescansOnlyTheTablesWhoseVersionChanged()
		{
			Launch();
			bool found = false;
			ServerResolve.Start(() => found = true, e => { });
			Assert.True(Player.RunUntil(() => found, 600));
			Assert.Equal(GameServer.BaseUrl, ServerSettings.ResolvedServerEndPoint[0]);

			AccountSyncResponse first = Sync();
			Assert.True(first.ok);
			Assert.False(string.IsNullOrEmpty(AccountPortal.CurrentAccountID));
			Assert.Equal(first.resolvedAccountId, AccountPortal.CurrentAccountID);
			Assert.Equal(first.accountDisplayName, AccountPortal.CurrentAccountDisplayName);
			// A fresh account synced from the server carries 500 coins.
			Assert.Equal(500, AccountPortal.CurrentAccountThapCoin);
			Assert.NotEmpty(ProductsTable.Instance.ddbTable.Items);
			Assert.Equal(first.productsTableVersion, ProductsTable.Instance.recordedTableVersion);
			Assert.Equal(first.gameVarsTableVersion, GameVarsTable.Instance.recordedTableVersion);

			// nothing changed: no table is scanned again
			int scans = Requests("core/scn");
			Assert.Equal(first.resolvedAccountId, Sync().resolvedAccountId);
			Assert.Equal(scans, Requests("core/scn"));

			// a new game var: only GameVars is scanned again, and the row arrives
			lock (GameServer.Gate)
				Tables.Open("GameVars", "GameVarName").Put(new Item().Set("GameVarName", "TestVar").Set("Value", "42"));
			AccountSyncResponse third = Sync();
			// Exactly one more scan proves only GameVars was rescanned, since only its table
			// version changed.
			Assert.Equal(scans + 1, Requests("core/scn"));
			Assert.Equal(third.gameVarsTableVersion, GameVarsTable.Instance.recordedTableVersion);
			Assert.Equal("42", GameVarsTable.Instance.GetValue("TestVar"));
		}

		[Fact]
		public void AccountSyncTransportFailureIsRetriedOnceThenReported()
		{
			Launch();
			int hits = 0;
			HttpListener broken = new HttpListener();
			broken.Prefixes.Add("http://127.0.0.1:47189/");
			broken.Start();
			// Answers every request with status 500 and counts it. Closing the listener makes
			// GetContext throw, which the catch turns into the end of the thread.
			Thread serve = new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext c = broken.GetContext();
						Interlocked.Increment(ref hits);
						c.Response.StatusCode = 500;
						c.Response.Close();
					}
				}
				catch (Exception) { }
			}) { IsBackground = true };
			serve.Start();
			try
			{
				string accountId = AccountPortal.CurrentAccountID;
				ServerSettings.ResolvedServerEndPoint[0] = "http://127.0.0.1:47189";
				AccountSyncResponse response = Sync();
				Assert.True(response.error);
				Assert.True(response.clientError);
				Assert.False(response.ok);
				// Two hits are the first request and its single retry.
				Assert.Equal(2, hits);
				// The failed sync must leave the current account id unchanged.
				Assert.Equal(accountId, AccountPortal.CurrentAccountID);
			}
			finally
			{
				broken.Close();
			}
		}

		[Fact]
		public void ASavedRegionStartResolvesTheServerStartsTheLocaleAndSyncs()
		{
			Launch();
			ChooseRegion();
			// The endpoint and the locale are cleared after the region is chosen, so the sync
			// screen itself must resolve the server and start the locale.
			ServerSettings.ResolvedServerEndPoint[0] = null;
			typeof(Locale).GetProperty("Strings").SetValue(null, null);

			Player.LoadScene(typeof(GlobalSyncScreen).Name);
			Assert.True(Player.RunUntil(() => Application.loadedLevelName == typeof(HomeScreen).Name, 3000));
			Assert.Equal(GameServer.BaseUrl, ServerSettings.ResolvedServerEndPoint[0]);
			Assert.Equal("EN", Locale.Strings.languageCode); // the region's second language: Thai is not patched in yet
			Assert.False(string.IsNullOrEmpty(AccountPortal.CurrentAccountID));
			// The whole start from the sync screen to the home screen makes exactly one core/sync
			// request.
			Assert.Equal(1, Requests("core/sync"));
		}

		// Region TH chosen on an earlier run: its table cached.
		void ChooseRegion()
		{
			ServerSettings.ResolvedServerEndPoint[0] = GameServer.BaseUrl;
			AppRegionMetaTable.Instance.Scan();
			// Waits until the region table scan is no longer transacting, so the table is cached
			// before the region id is saved.
			Assert.True(Player.RunUntil(() => !AppRegionMetaTable.Instance.IsTransacitoning, 600));
			AppRegionMeta.SelectedAppRegionId = "TH";
		}

		// A new process on the same saved data.
		void Relaunch()
		{
			NewProcess();
			Player.Reset();
			Launch();
		}

		[Fact]
		public void ATamperedSavedOptionFallsBackToItsDefault()
		{
			Launch();
			Options.LowGraphics = true;
			Options.LaneTransparency = 0.5f;
			// The raw PlayerPrefs write changes the saved value without going through Options, so
			// Initialize's check rejects it. Only that option falls back, to 1; LowGraphics keeps
			// its saved true.
			PlayerPrefs.SetFloat("Options_LaneTransparency", 0.1f);
			Options.Initialize();
			Assert.True(Options.LowGraphics);
			Assert.Equal(1f, Options.LaneTransparency);
		}

		[Fact]
		public void AnAnswerWithABadSignatureIsRefused()
		{
			Launch();
			HttpListener forger = new HttpListener();
			forger.Prefixes.Add("http://127.0.0.1:47188/");
			forger.Start();
			// Answers a single request with an AES_encrypt-ed body whose inner JSON claims ok with
			// the account "forged".
			new Thread(() =>
			{
				try
				{
					HttpListenerContext c = forger.GetContext();
					byte[] body = System.Text.Encoding.UTF8.GetBytes(EncodeHelper.AES_encrypt(
						"{\"j\":\"{\\\"ok\\\":true,\\\"resolvedAccountId\\\":\\\"forged\\\"}\",\"s\":\"x\",\"t\":\"1\"}"));
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			try
			{
				ServerSettings.ResolvedServerEndPoint[0] = "http://127.0.0.1:47188";
				string accountId = AccountPortal.CurrentAccountID;
				AccountSyncResponse response = Sync();
				Assert.False(response.ok);
				// AccountSync refuses the body and reports "invalid response" instead of taking
				// the forged account.
				Assert.Equal("invalid response", response.errorMessage);
				Assert.Equal(accountId, AccountPortal.CurrentAccountID);
			}
			finally
			{
				forger.Close();
			}
		}

		[Fact]
		public void ScannedTablesComeBackFromTheirCacheAfterARestart()
		{
			Launch();
			ServerSettings.ResolvedServerEndPoint[0] = GameServer.BaseUrl;
			AccountSyncResponse first = Sync();
			int products = ProductsTable.Instance.ddbTable.Items.Count;
			Assert.True(products > 0);

			// Relaunch brings a new process, a reset player and a new launch, but keeps the saved
			// data on disk.
			Relaunch();
			// The products are back before any sync, so they come from the cache.
			Assert.Equal(products, ProductsTable.Instance.ddbTable.Items.Count);
			Assert.Equal(first.productsTableVersion, ProductsTable.Instance.recordedTableVersion);
			int scans = Requests("core/scn");
			Sync();
			// The cached versions match the server's, so the sync after the restart scans no
			// table.
			Assert.Equal(scans, Requests("core/scn"));
		}
	}
}
