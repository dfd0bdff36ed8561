/*
 * Runs the in-app purchase shop screen. Start leads to table recovery, then store initialization,
 * then the product query, and ProductQueried builds one package control per valid product. A tap
 * on a package leads through PurchaseCallback to a store purchase, whose redeem result is handled
 * in RedeemCallback. Restore replays pending store receipts one at a time through the same
 * RedeemCallback. The listRequesting, purchasing and restoring flags and the active redeem
 * transaction together form Processing. Processing blocks new requests and back navigation. Each
 * failure offers Retry, and Cancel either loads the back screen or clears the flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ShoppingScreen : MonoBehaviour
{
	/// <summary>
	/// Another screen can set this before loading the shop to change where Back goes. Start
	/// consumes it once and OnDestroy clears it.
	/// </summary>
	public static string overrideBackScreen;
	
	public BackButton		backButton;
	public UITable	 		table;
	public TPPackageControl	tpPackagePrefab;
	public PlayerBar		playerBar;
	public GameObject		restoreButton;
	public UILabel			promotionMessage;
	

	TPShopBase					tpshop;
	bool						listRequesting;
	bool						purchasing;
	bool						restoring;
	DatabaseHubTransaction		redeem;

	int recoverErrorCount;
	int redeemErrorCount;
	bool redeemError;

	bool Processing { get {return listRequesting || purchasing || restoring || redeem != null;} }
	int restoredCount;
	
	
	/// <summary>
	/// This is the back-button filter. Leaving is refused while a request is in flight, or after a
	/// purchase whose redeem failed until a restore succeeds.
	/// </summary>
	bool TryBack(bool b)
	{
		if (Processing)
			return false;
		
		if (redeemError)
		{
			ShowIncompletedRedeemWarning();
			return false;
		}
		
		return true;
	}


	void OnDestroy()
	{
		overrideBackScreen = null;
	}
	


	void Awake()
	{
		// The store component is added in Awake, so Start can check for it before anything else
		// runs.
		tpshop = gameObject.AddComponent<TPShop_Unity>();
	}
	
	void Start()
	{
		backButton.allowFilter = TryBack;
		

		if (!String.IsNullOrEmpty(overrideBackScreen))
		{
			backButton.screen = overrideBackScreen;
			overrideBackScreen = null;
		}
		
		// With no store or with shopping disabled, the screen goes straight back and skips every
		// request.
		if (tpshop == null || !ClientSettings.IsShoppingEnabled)
		{
			backButton.BackCall();
			return;
		}
		
		// The restore button stays hidden until a non-empty product list arrives.
		restoreButton.SetActive(false);

		TryStart();
	}
	
	
	void TryStart()
	{
		ActivityView.Show(Locale.Strings.homeUpdating);
		// Retry calls TryStart again. Cancel loads the back screen.
		TableRecovery.TryRecover((bool ok)=>
		{
			ActivityView.Hide();
			if (ok)
			{
				InitializeService();
				playerBar.ToggleOn();
			}
			else
			{
				recoverErrorCount++;
				int errorCode = 602;
				string title = Locale.Strings.clientError;
				string msg = Locale.Strings.unableToLoadProductList;
				msg = msg.Replace("XXXXX", errorCode.ToString());
				msg += "\n" + ClientSettings.SupportMessage;
				MsgBox.RetryCancel("["+errorCode+"] "+title, msg, TryStart, ()=>
				{
					UnityEngine.SceneManagement.SceneManager.LoadScene(backButton.screen);
				});
			}
		}, true, IAPTable.Instance);
	}

	
	void InitializeService()
	{
		tpshop.InitializeService((bool initialized, string message) =>
		{
			if (initialized)
			{
				Query();
			}
			else
			{
				int errorCode = 6022;
				string title = Locale.Strings.clientError;
				string msg = Locale.Strings.unableToInitIAPPurchase;
				msg += "\n" + message;
				msg += "\n" + ClientSettings.SupportMessage;
				MsgBox.RetryCancel("["+errorCode+"] "+title, msg, InitializeService, ()=>
				{
					UnityEngine.SceneManagement.SceneManager.LoadScene(backButton.screen);
				});
			}
		});
	}
	

	
	List<string> CreateAllItemsList()
	{
		var IAPProductIdList = new List<string>();
		// One IAP id is collected for every table row, inactive ones included. Filtering happens
		// later in CreateProductControl.
		foreach (DdbItem item in IAPTable.Instance.ddbTable.Items)
		{
			string IAPId = item.GetAttribute("IAPId");
			IAPProductIdList.Add(IAPId);
		}
		return IAPProductIdList;
	}

	
	void Query()
	{
		if (Processing)
			return;
		
		listRequesting = true;
		ActivityView.Show(Locale.Strings.homeUpdating);
		
		var IAPProductIdList = CreateAllItemsList();
		tpshop.QueryProducts(IAPProductIdList, ProductQueried);
	}
	
		
	
	
	void ProductQueried(List<IAPProductInfo> products, bool recommendRecover)
	{
		listRequesting = false;
		ActivityView.Hide();
					
		if (products == null || products.Count == 0)
		{
			// A null list is reported as 604 and an empty list as 603.
			int errorCode = (products == null) ? 604 : 603;
			string title = Locale.Strings.productListing;
			string msg = Locale.Strings.unableToFindProduct;
			msg = msg.Replace("XXXXX", errorCode.ToString());
			msg += "\n" + ClientSettings.SupportMessage;
			MsgBox.RetryCancel("["+errorCode+"] "+title, msg, Query, ()=>
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene(backButton.screen);
			});
			return;
		}
				
		restoreButton.SetActive(true);
		
		foreach (IAPProductInfo p in products)
		{
			CreateProductControl(p.productId, p.priceStr, p.currencyCode);
		}
		
		playerBar.ToggleOn();
		
		if (ClientSettings.IsShoppingPromotion)
			promotionMessage.text = ClientSettings.ShoppingPromotionMessage;
		
		// When the store reports unfinished transactions, the user is offered a restore.
		if (recommendRecover)
			MsgBox.OKCancel(Locale.Strings.pendingPurchase, Locale.Strings.pendingPurchase_msg, Restore);
	}
	
	
		
	void CreateProductControl(string iapId, string priceStr, string currencyCode)
	{
		DdbItem item = IAPTable.Instance.ddbTable.GetItem(iapId);
		if (item == null)
			return;
		
		// Rows are skipped if they are missing, not marked "Yes" as active, or have a non-integer
		// ThappointTotal.
		if (item.GetAttribute("Active") != "Yes")
			return;

		string amount = item.GetAttribute("ThappointTotal");
		int amountInt;
		if (!Int32.TryParse(amount, out amountInt))
			return;

		
		TPPackageControl tpPackage = GameObject.Instantiate(tpPackagePrefab);
		// The amount is zero-padded to ten digits, for example 500 becomes "0000000500", so
		// ordering the children by name follows the amount.
		tpPackage.name = amountInt.ToString("0000000000");
		tpPackage.transform.parent = table.transform;
		tpPackage.transform.localScale = new Vector3(1, 1, 1);
		tpPackage.SetIAPItem(iapId, priceStr, currencyCode, PurchaseCallback);
	
		table.Reposition();
	}
	
	
	
	void ShowIncompletedRedeemWarning()
	{
		string msg = Locale.Strings.incompletedRedeemWarning_msg;
		msg += "\n" + ClientSettings.SupportMessage;
		MsgBox.OK(Locale.Strings.warning, msg);
	}
	
	

	public void PurchaseCallback(string iapId)
	{	
		if (Processing)
			return;
		
		if (redeemError)
		{
			ShowIncompletedRedeemWarning();
			return;
		}
		
		DoPurchaseAndRedeem(iapId);
	}
	
	
	void DoPurchaseAndRedeem(string productId)
	{
		purchasing = true;
		tpshop.Purchase(productId,
				RedeemStarted,
				
				RedeemRecursive,
				
				PurchaseCancelCallback,
				
				PurchaseFailCallback
			);
	}
	
	void RedeemRecursive(RedeemResponse response)
	{
		// The retry action re-enters this method with the same response object.
		RedeemCallback(response, ()=> RedeemRecursive(response));
	}
	
	
	
	
	
	
	
	void RedeemStarted(DatabaseHubTransaction transaction)
	{
		// Storing the transaction keeps Processing true and lets RedeemCallback ignore responses
		// that belong to any other transaction.
		redeem = transaction;
	}
	
	
	
	void PurchaseCancelCallback(string message)
	{
		purchasing = false;
		ActivityView.Hide();
	}
	
	void PurchaseFailCallback(string message)
	{
		purchasing = false;
		ActivityView.Hide();
		
		int errorCode = 605;
		string title = Locale.Strings.purchaseError;
		string msg = Locale.Strings.purchaseError_msg;
		msg = msg.Replace("XXXXX", errorCode.ToString());
		msg += "\n" + message;
		msg += "\n" + ClientSettings.SupportMessage;
		MsgBox.OK("["+errorCode+"] "+title, msg);
	}
	
	
	
	void RedeemCallback(RedeemResponse response, Action onRetry)
	{
		// Responses for a transaction other than the current one are dropped.
		if (redeem != response.transaction)
			return;
			
		if (response.ok)
		{
			// When notNeedRestore is set, the flags and message are skipped, but the receipt is
			// still confirmed with the store.
			if (!response.notNeedRestore)
			{
				purchasing = false;
				redeemErrorCount = 0;
				redeemError = false;

				playerBar.ToggleOn();
				{
					string doneWhat = restoring ? Locale.Strings.recovered : Locale.Strings.obtained;
					ActivityView.Hide();

					string msg = Locale.Strings.redeemCallback_msg;
					msg = msg.Replace("XXXXX", doneWhat.ToLower());
					msg = msg.Replace("YYYYY", response.gainThapPoint.ToString());

					MsgBox.OK(Locale.Strings.success, msg);
				}
			}
			
			tpshop.ConfirmRedeem(response.iapid);
			redeem = null;
		}
		else
		{
			// Only a failure during a purchase marks redeemError. After that, Back and new
			// purchases show a warning until a restore run finishes.
			if (purchasing)
				redeemError = true;
				
			++redeemErrorCount;
	
			ActivityView.Hide();
			int errorCode = response.errorcode;
			string title = string.Empty;
			string msg = string.Empty;
			
			// An error code of 0 is treated as a connection failure and shown as 601.
			if (errorCode == 0)
			{
				errorCode = 601;
				title = Locale.Strings.connectionFailed;
				msg = Locale.Strings.connectionFailed_msg;
			}
			else
			{
				title = response.isclienterror ? Locale.Strings.clientError : Locale.Strings.serverError;
				string restoreOrRedeem = restoring ? Locale.Strings.recover : Locale.Strings.redeem;

				msg = Locale.Strings.restoreIAPError_msg;
				msg = msg.Replace("YYYYY", restoreOrRedeem.ToLower());
				msg = msg.Replace("XXXXX", errorCode.ToString());
				
			}
			msg += "\n" + ClientSettings.SupportMessage;
			
			// Cancel drops the whole operation by clearing every flag and the transaction.
			MsgBox.RetryCancel("["+errorCode+"] "+title, msg, onRetry, ()=>
			{
				purchasing = false;
				restoring = false;
				redeem = null;
				ActivityView.Hide();
			});
		}
	}
	
	
	
	
	
	
	void Restore()
	{
		if (Processing)
			return;
		
		restoredCount = 0;
		restoring = true;
		ActivityView.Show(Locale.Strings.recovering);
		// The full IAP id list goes to the store, which reports the receipts to replay.
		tpshop.Recover(CreateAllItemsList(), RecoverStarting, RecoverFailed);
	}
	
	
	void RecoverStarting(List<IAPProductRecoverInfo> toRestore)
	{
		if (toRestore == null || toRestore.Count == 0)
		{
			MsgBox.OK(Locale.Strings.recover, Locale.Strings.noTransactionToRecover);
			restoring = false;
			ActivityView.Hide();
		}
		else
		{
			Redeem_Restore(toRestore);
		}
	}
	
	
	void RecoverFailed(string message)
	{
		restoring = false;
		ActivityView.Hide();
		MsgBox.OK(Locale.Strings.recover, message);
	}
	
	
	void Redeem_Restore(List<IAPProductRecoverInfo> toRestore)
	{
		// The list is consumed from the front. Each success removes item 0 and recurses, and a
		// retry re-sends the same head. For example, with three receipts where the second fails,
		// Retry sends the second again.
		if (toRestore.Count == 0)
			return;
		
		redeem = RedeemService.Purchase(
			toRestore[0].transactionId,
			toRestore[0].productId,
			toRestore[0].receipt,
			toRestore[0].signature,
			toRestore[0].originalJson,
			toRestore[0].developerPayload,
			true,
			(r)=>
			{
				// RedeemCallback confirms the receipt and clears the transaction before the next
				// item sets a new one.
				RedeemCallback(r, ()=>Redeem_Restore(toRestore));
				
				if (r.ok)
				{
					if (!r.notNeedRestore)
						++restoredCount;
					
					toRestore.RemoveAt(0);
					if (toRestore.Count > 0)
						Redeem_Restore(toRestore);
					else
					{
						restoring = false;
						ActivityView.Hide();
						redeemError = false;
						// Only successes without notNeedRestore count, so a run with nothing new
						// reports that there was nothing to recover.
						if (restoredCount == 0)
						{
							MsgBox.OK(Locale.Strings.recover, Locale.Strings.noItemToRecover);
						}
						else
						{
							MsgBox.OK(Locale.Strings.recover, Locale.Strings.recoverCompleted);
						}
					}
				}
			});
	}
	
	
}
