// Billing stand-in behind UnityPurchasing: initialises with the configured products and answers every purchase unpaid
// (OnPurchaseFailed with PaymentDeclined) unless a test has called PayNextPurchases(true).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.StandIn
{
	public class StoreStandIn : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static bool pay;
		readonly IStoreListener listener;
		readonly HashSet<Product> pending = new HashSet<Product>();

		// For tests only: while true, purchases succeed and reach the listener's ProcessPurchase with a receipt.
		public static void PayNextPurchases(bool paid)
		{
			pay = paid;
		}

		internal static string StoreName
		{
			get { return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ? "AppleAppStore" : GooglePlay.Name; }
		}

		StoreStandIn(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			// Every product gets a made-up title and a price of 0.01 USD, where a real store
			// returns its own listing.
			products = new ProductCollection(definitions.ConvertAll(d => new Product(d, new ProductMetadata("Fake title for " + d.id, "USD", 0.01m))).ToArray());
		}

		internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
		{
			if (definitions.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StoreStandIn store = new StoreStandIn(listener, definitions);
			listener.OnInitialized(store, store);
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			if (product == null || !product.availableToPurchase)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (pending.Contains(product))
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				return;
			}
			if (!pay)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			string id = product.definition.storeSpecificId;
			product.transactionID = "standin." + Guid.NewGuid().ToString("N");
			string payload;
			// Receipts take Unity IAP's unified form, but Google Play's payload has an empty
			// signature and Apple's is base64 JSON, where real stores send signed data.
			if (StoreName == GooglePlay.Name)
			{
				JObject purchase = new JObject { { "orderId", product.transactionID }, { "productId", id }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", product.transactionID } };
				payload = new JObject { { "json", purchase.ToString(Newtonsoft.Json.Formatting.None) }, { "signature", "" } }.ToString(Newtonsoft.Json.Formatting.None);
			}
			else
			{
				payload = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(new JObject { { "transaction_id", product.transactionID }, { "product_id", id } }.ToString(Newtonsoft.Json.Formatting.None)));
			}
			product.receipt = new JObject { { "Store", StoreName }, { "TransactionID", product.transactionID }, { "Payload", payload } }.ToString(Newtonsoft.Json.Formatting.None);
			pending.Add(product);
			if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
			{
				pending.Remove(product);
			}
		}

		public void ConfirmPendingPurchase(Product product)
		{
			pending.Remove(product);
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		// Nothing was ever bought from this store, so there is nothing to restore.
		public void RestoreTransactions(Action<bool> callback)
		{
			callback(false);
		}
	}
}
