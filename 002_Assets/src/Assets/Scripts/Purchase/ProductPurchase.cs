/*
 * Runs the client side of buying a catalogue product with in-game currency: it decides whether a
 * level product can be bought, shows a confirmation dialog, checks the local balance and sends one
 * purchase request to the server. DoClientBuy builds the dialog, and its Buy button calls
 * ValidateBuyable and then Purchase. Purchase validates again, builds a query-string URL and
 * enqueues a DatabaseHubTransaction. The static currentTransaction is shared state: it is set when
 * a request is enqueued and cleared in its callback, and Purchase refuses a second request while
 * it is set. On a parsed reply, Handle writes the returned balance and inventory before the
 * caller's callback runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class ProductPurchase
{
	#region Send Analytics

	static void SendAnalytic (string action, string productId, SongPurchaseLocation location)
	{
	}

	#endregion

	/// <summary>
	/// Holds the in-flight purchase request. It is non-null from the moment Purchase enqueues it
	/// until its completion callback runs, and that is what IsTransactioning reports.
	/// </summary>
	static DatabaseHubTransaction currentTransaction;
	public static bool IsTransactioning
	{
		get
		{
			return currentTransaction != null;
		}
	}

	/// <summary>
	/// Rejects non-level, IsThapsterModeExclusive, unreleased and expired products, then decides by
	/// the play mode that PlayRequest predicts. Outside Thapster mode, a "Free" prediction is
	/// buyable only when the product's free daily limit is above 0. "Arcade" and "DcArcade" are
	/// buyable in either mode. Any other mode string, and "Free" in Thapster mode, returns false.
	/// </summary>
	public static bool IsBuyable (bool isThapsterMode, string productId)
	{
		if (!ProductsTable.Instance.IsLevelProduct (productId))
			return false;
		
		if (ProductsTable.Instance.IsThapsterModeExclusive (productId))
			return false;

		if (!ProductsTable.Instance.IsReleased (isThapsterMode, productId))
			return false;

		if (ProductsTable.Instance.IsExpired (isThapsterMode, productId))
			return false;

		string mode = PlayRequest.PredictPlayMode (isThapsterMode, productId);
		if (!isThapsterMode && mode == "Free")
		{
			int freeDailyLimit = ProductsTable.Instance.GetFreeDailyLimit(productId);
			if(freeDailyLimit > 0)
			{
				return true;
			}else{
				return false;
			}
		}
		
		if (mode == "Arcade" || mode == "DcArcade")
			return true;
		
		return false;
	}

	/// <summary>
	/// Shows an OK box titled "[code] topic". Its body is the localized unable-to-buy text with
	/// XXXXX replaced by the code, followed by the support message. onOk runs when the box is
	/// dismissed.
	/// </summary>
	static void DoClientBuyError (string topic, int errorcode, bool isclient, string errormessage, Action onOk)
	{
		var message = Locale.Strings.unableToBuySong.Replace ("XXXXX", errorcode.ToString ());
		message = message + "\n" + ClientSettings.SupportMessage;
		MsgBox.OK ("[" + errorcode + "] " + topic, message, onOk);
	}



	/// <summary>
	/// Non-level products go straight to onInvalid with no dialog. Otherwise a box is shown with
	/// Cancel, Buy and, when a trial is available, Try. The action list is built in the same order
	/// as the text list, so entry i of one belongs to entry i of the other. onPurchasing receives
	/// the enqueued transaction, or null when Purchase turned the request down.
	/// </summary>
	public static void DoClientBuy (string productId, Action<DatabaseHubTransaction> onPurchasing, Action onInvalid, Action onSuccess, Action onCancel, Action onError, SongPurchaseLocation location = SongPurchaseLocation.None, bool allowSuggestFreePlay = true, Texture2D iconTexture = null)
	{
		if (!ProductsTable.Instance.IsLevelProduct (productId))
		{
			if (onInvalid != null)
				onInvalid ();
			return;
		}

		var songName = '"' + ProductsTable.Instance.GetDisplayName (productId) + '"';
		var tp = ProductsTable.Instance.GetDiscountedPurchaseThapPoint (productId);
		var isDiscounting = ProductsTable.Instance.IsDiscounting (productId);

		// Only the discount template carries the percent (ZZZZZ) and base price (WWWWW)
		// placeholders, so those two replacements run only when discounting.
		var message = isDiscounting ? Locale.Strings.buySongConfirmDiscounting : Locale.Strings.buySongConfirm;
		message = message.Replace ("XXXXX", songName);
		message = message.Replace ("YYYYY", tp.ToString () + " TP");
		if (isDiscounting) {
			message = message.Replace ("ZZZZZ", ProductsTable.Instance.GetDiscountPercentInt (productId).ToString ());
			message = message.Replace ("WWWWW", ProductsTable.Instance.GetBasePurchaseThapPoint (productId).ToString () + " TP");
		}

		// Try is offered only when the caller allows it and either a trial play is valid or the
		// product is free forever or still has free quota. The same flag later decides whether a
		// third action is appended.
		var isTrialAvailable = allowSuggestFreePlay && (PlayRequest.IsTrialValid(TheGame.IsThapsterMode, productId) || ProductsTable.Instance.IsFreeForeverOrHasFreeQuotaLeft(productId));
		List<string> buttonTexts = new List<string> ();
		buttonTexts.Add (Locale.Strings.buySongCancel);
		buttonTexts.Add ("[AAFC57]" + Locale.Strings.buySongOk);
		if (isTrialAvailable)
			buttonTexts.Add (Locale.Strings.buySongTry);

		List<Action> buttonActions = new List<Action> ();

		// Cancel action, first in the list to match the first button text.
		buttonActions.Add (() =>
		{
			SendAnalytic("CancelClick", productId, location);
			if (onCancel != null)
				onCancel ();
		});

		// Buy action. Validation runs at click time, so it checks the balance as it is when the
		// button is pressed rather than when the dialog opened.
		buttonActions.Add (() =>
		{
			SendAnalytic("BuyClick", productId, location);
			
			string fail;
			bool notEnough;
			int uncaredErrorCode;
			int price;
			string unknownCurrency;
			bool validOk = ValidateBuyable (productId, out price, out fail, out uncaredErrorCode, out notEnough, out unknownCurrency);
			if (!validOk)
			{
				// A currency shortfall offers a jump to the IAP shop. Any other validation failure
				// only reaches onInvalid, with no message.
				if (notEnough)
				{
					SendAnalytic("NotEnoughTP", productId, location);
					
					var msg = Locale.Strings.buySongNotEnoughTP;
					msg = msg.Replace("XXXXX", songName); 
					MsgBox.TwoOptions("TP", msg, Locale.Strings.buySongBuyTP, "[BDBDBD]" + Locale.Strings.cancel, ()=>
					{
						ShopDialogNewUI.Show(EasyShopType.IAP);
					}, null);
				}
				
				if (onInvalid != null)
					onInvalid ();
				
				return;
			}
			
			// Purchase calls this callback synchronously when its own validation fails or a
			// purchase is already in flight, and then returns null.
			var transaction = Purchase (productId, (r) =>
			{
				// A response with neither ok nor error set calls none of the caller's actions.
				if (r.ok)
				{
					SendAnalytic("PurchaseSuccess", productId, location);
					// Both kinds of currency widget are refreshed so the screen shows the balance
					// Handle has already written.
					CurrencyWidget.SyncAllWidgets();
					CurrencyAmount.SyncAllWidgets();
					if (onSuccess != null)
						onSuccess ();
				}
				else if (r.error)
				{
					var errcode = r.errorcode;
					var topic = string.Empty;
					// An error code of 0 is shown as 401 under the connection-failed topic. Other
					// codes keep their value and are labelled client or server error by
					// isclienterror.
					if (errcode == 0)
					{
						errcode = 401;
						topic = Locale.Strings.connectionFailed;
					}else
					{
						topic = r.isclienterror ? Locale.Strings.clientError : Locale.Strings.serverError;
					}
					SendAnalytic("PurchaseFail", productId, location);
					DoClientBuyError (topic, errcode, r.isclienterror, r.errorMessage, () =>
					{
						if (onError != null)
							onError ();
					});
				}
			});
			if (onPurchasing != null)
				onPurchasing (transaction);
		});

		// The Try action is added only together with its button text, which keeps both lists the
		// same length.
		if (isTrialAvailable) {
			buttonActions.Add (() =>
			{
				SendAnalytic("TryFreeClick", productId, location);
				PreGameDialog.Show (productId, TheGame.IsThapsterMode);
			});
		}

		SendAnalytic ("ShowDialog", productId, location);
		MsgBox.Show (Locale.Strings.buy, message, buttonTexts.ToArray (), buttonActions.ToArray (), false, null, iconTexture);
	}

	/// <summary>
	/// Returns "Purchase" for a known product that is not yet in the inventory, and null otherwise.
	/// Purchase sends this as expc, and a null concatenates as an empty value.
	/// </summary>
	public static string PredictPurchaseMode (string productId)
	{
		var product = ProductsTable.Instance.GetProduct (productId);
		if (product == null)
			return null;
		
		
		if (InventoryTable.Instance.HasProduct (productId))
			return null;
		
		return "Purchase";
	}

	/// <summary>
	/// Fills price, the currency parameter name and, on failure, a message and code. Level products
	/// use the discounted TP price, which must be above 0. Skins use Theme's discounted price in
	/// coins or TP. The balance compared is the account value plus its temporary bias: 90 TP with a
	/// bias of 10 allows a price of 100 but not 101. Products that are neither level nor skin, and
	/// skins sold in neither currency, pass with price 0 and a null parameter name.
	/// </summary>
	public static bool ValidateBuyable (string productId, out int price, out string errorMessage, out int errorcode, out bool notEnoughCurrency, out string expectCurrencyParamName)
	{
		expectCurrencyParamName = null;
		notEnoughCurrency = false;
		errorcode = 0;
		price = 0;
		
		var product = ProductsTable.Instance.GetProduct (productId);
		if (product == null)
		{
			errorMessage = "Unable to find product";
			errorcode = 402;
			return false;
		}

		price = 0;

		if (ProductsTable.Instance.IsLevelProduct (productId))
		{
			// Validate level thap point is enough or not
			price = ProductsTable.Instance.GetDiscountedPurchaseThapPoint (productId);
			// extp or extc becomes the query parameter name that Purchase uses to send the
			// expected price.
			expectCurrencyParamName = "extp";
			if (price <= 0)
			{
				errorMessage = "Invalid product purchase thappoint";
				errorcode = 403;
				return false;
			}

			if (price > AccountPortal.CurrentAccountThapPoint + AccountPortal.CurrentAccountThapPointTempBias)
			{
				notEnoughCurrency = true;
				errorMessage = "You don't have enough Thappoint";
				errorcode = 404;
				return false;
			}
		}else if (ProductsTable.Instance.IsSkinProduct (productId))
		{
			// Validate theme price is enough or not
			if (ProductsTable.Instance.IsTCPurchasableSkin (productId))
			{
				// Validate thap coin
				price = Theme.Get (productId).DiscountedPrice.Value;
				expectCurrencyParamName = "extc";
				if (price > AccountPortal.CurrentAccountThapCoin + AccountPortal.CurrentAccountThapCoinTempBias)
				{
					notEnoughCurrency = true;
					errorMessage = "You don't have enough Thapcoin";
					errorcode = 405;
					return false;
				}
			}else if (ProductsTable.Instance.IsTPPurchasableSkin (productId))
			{
				price = Theme.Get (productId).DiscountedPrice.Value;
				expectCurrencyParamName = "extp";
				if (price > AccountPortal.CurrentAccountThapPoint + AccountPortal.CurrentAccountThapPointTempBias)
				{
					var originalPrice = ProductsTable.Instance.GetSkinPurchaseTPPrice (productId);
					notEnoughCurrency = true;
					errorMessage = "You don't have enough Thappoint";
					errorcode = 406;
					return false;
				}
			}
		}

		errorMessage = null;
		return true;
	}

	/// <summary>
	/// If local validation fails, or another purchase is still in flight (code 4001), the callback
	/// gets an error response marked as a client error, synchronously, and null is returned with
	/// nothing sent. Otherwise the transaction is stored as currentTransaction, and an activity
	/// view stays up until the reply arrives.
	/// </summary>
	public static DatabaseHubTransaction Purchase (string productId, Action<ProductPurchaseResponse> callback)
	{
		string errorMessage = null;
		bool notEnoughCurrency;
		int price, errorcode;
		string expectCurrencyParamName;
		bool valid = ValidateBuyable (productId, out price, out errorMessage, out errorcode, out notEnoughCurrency, out expectCurrencyParamName);
		if (valid && IsTransactioning)
		{
			valid = false;
			errorcode = 4001;
		}
		
		if (!valid)
		{
			if (callback != null)
			{
				var r = new ProductPurchaseResponse();
				r.error = true;
				r.errorcode = errorcode;
				r.isclienterror = true;
				r.errorMessage = errorMessage;
				callback (r);
			}
			return null;
		}
		
		// A fresh GUID per request goes out as token and is kept in the response as requestToken.
		var token = Guid.NewGuid().ToString();
		var script = ServerScripts.Core_ProductPurchase;
		// Index 1 is the second server set, whose resolved host ServerResolve writes.
		var url = ServerSettings.ResolvedServerEndPoint[1] + "/" + script;

		// The current balances are sent without the temporary bias that ValidateBuyable adds.
		url += "?aid=" + AccountPortal.CurrentAccountID +
			"&fid=" + AccountPortal.CurrentAccountConnectedFacebookID +
				"&pid=" + productId +
				"&crtp=" + AccountPortal.CurrentAccountThapPoint +
				"&crtc=" + AccountPortal.CurrentAccountThapCoin +
				"&" + expectCurrencyParamName + "=" + price +
				"&expc=" + PredictPurchaseMode (productId) +
				"&token=" + token;
		
		var purchaseTransaction = new DatabaseHubTransaction (url);
		var response = new ProductPurchaseResponse ();
		response.transaction = purchaseTransaction;
		response.requestToken = token;
		response.script = script;
		// Both references are cleared first, so IsTransactioning is already false inside Handle
		// and the caller's callback.
		purchaseTransaction.callback = (t) =>
		{
			purchaseTransaction = null;
			currentTransaction = null;
			if (response.ParseTransaction (t))
			{
				Handle (response);
			} else {
			}
			if (callback != null)
				callback (response);
			t.Dispose();
			ActivityView.Hide();
		};
		
		// Set before enqueueing, so any call made before completion sees IsTransactioning as true.
		currentTransaction = purchaseTransaction;
		DatabaseHubWorker.Enqueue (purchaseTransaction);
		ActivityView.Show (string.Empty);
		return purchaseTransaction;
	}

	/// <summary>
	/// Writes the returned balance to the currency that typeBalance names; any value other than
	/// "ThapPoint" or "ThapCoin" leaves both balances alone. It then merges the returned inventory
	/// json with its version.
	/// </summary>
	static void Handle (ProductPurchaseResponse response)
	{
		if (response.currentBalance != null && response.typeBalance == "ThapPoint")
			AccountPortal.CurrentAccountThapPoint = response.currentBalance.Value;
		
		if (response.currentBalance != null && response.typeBalance == "ThapCoin")
			AccountPortal.CurrentAccountThapCoin = response.currentBalance.Value;

		InventoryTable.Instance.AddInventory (response.json, response.inventoryVersion);
	}

}
