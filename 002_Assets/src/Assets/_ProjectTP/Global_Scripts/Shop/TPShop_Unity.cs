/*
 * Connects the shop contract to Unity IAP through one static store listener that all shop
 * instances share. The listener points back at the most recently awakened shop and invokes that
 * shop's stored callbacks. QueryProducts initialises Unity IAP on first use and answers through
 * QueryCallback once initialisation succeeds or fails. Purchase stores the caller's callbacks and
 * starts a store purchase, whose result arrives in ProcessPurchase or OnPurchaseFailed.
 * ProcessPurchase records local history, sends the receipt to RedeemService and finishes the store
 * transaction according to platform, while Recover turns leftover history into recovery records.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class TPShop_Unity : TPShopBase
{
    #region Tp's Shop Routine
    /// <summary>
    /// Static, so the controller obtained by one initialisation is kept across shop instances.
    /// </summary>
    static TPShop_Unity_StoreListener _listener;
    static TPShop_Unity_StoreListener listener
    {
        get
        {
            if(_listener == null)
            {
                _listener = new TPShop_Unity_StoreListener();
            }

            return _listener;
        }
    }

    /// <summary>
    /// Held only until QueryCallback runs, which clears it so that one query gets exactly one
    /// answer.
    /// </summary>
    Action<List<IAPProductInfo>, bool> QueryProducts_callback;
    /// <summary>
    /// These callbacks are read by the listener; their second string parameter carries the
    /// store-specific product id.
    /// </summary>
    internal Action<DatabaseHubTransaction, string> _purchaseStarted;
    internal Action<RedeemResponse> _purchaseCallback;
    internal Action<string, string> _purchaseCanceled;
    internal Action<string, string> _purchaseFailed;


    void Awake()
    {
        // Each Awake repoints the shared listener, so its callbacks go to the newest shop
        // instance.
        listener.shop = this;
    }

    public override void InitializeService(Action<bool, string> callback)
    {
        callback.Invoke(true, null);
    }

    internal void QueryCallback()
    {
        // A null controller means initialisation failed, and the query is answered with a null
        // list.
        if(listener.m_StoreController == null)
        {
            QueryProducts_callback.Invoke(null, false);
            QueryProducts_callback = null;
        }
        else
        {
            List<IAPProductInfo> products = new List<IAPProductInfo>();

            // Lists every product the controller knows, not only the ids passed to the latest
            // query.
            foreach (Product product in listener.m_StoreController.products.all)
            {
                // priceStr is the decimal localizedPrice turned into text, so it carries no
                // currency symbol; currencyCode is given separately.
                IAPProductInfo productInfo = new IAPProductInfo
                {
                    productId = product.definition.storeSpecificId,
                    currencyCode = product.metadata.isoCurrencyCode,
                    name = product.metadata.localizedTitle,
                    priceStr = product.metadata.localizedPrice.ToString(),
                };

                products.Add(productInfo);
            }

            QueryProducts_callback.Invoke(products, false);
            QueryProducts_callback = null;
        }
    }

    public override void QueryProducts(List<string> productIds, Action<List<IAPProductInfo>, bool> callback)
    {
        bool isSandboxTest = false;

        if(isSandboxTest)
        {
            List<IAPProductInfo> products = new List<IAPProductInfo>();

            foreach (string productId in productIds)
            {
                IAPProductInfo productInfo = new IAPProductInfo
                {
                    productId = productId,
                    name = IAPTable.Instance.GetName(productId),
                    currencyCode = "USD",
                    priceStr = IAPTable.Instance.GetAttribute(productId, "Price_US"),
                };

                products.Add(productInfo);
            }

            callback.Invoke(products, false);
        }
        else
        {
            // Stored before either branch, because QueryCallback reads it whether it runs now or
            // after initialisation.
            QueryProducts_callback = callback;

            // If we have already connected to Purchasing ...
            if(listener.IsInitialized())
            {
                QueryCallback();
                // ... we are done here.
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Add a product to sell / restore by way of its identifier, associating the general identifier
            // with its store-specific identifiers.
            foreach (string productId in productIds)
            {
                // Every id is registered as a consumable under the same id for both the Apple and
                // Google Play stores.
                builder.AddProduct(productId, ProductType.Consumable, new IDs
                {
                    { productId, "AppleAppStore" },
                    { productId, GooglePlay.Name },
                });
            }

            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(listener, builder);
        }
    }

    public override void Purchase(string productId, Action<DatabaseHubTransaction> purchaseStarted, Action<RedeemResponse> purchaseCallback, Action<string> purchaseCanceled, Action<string> purchaseFailed)
    {
        // The public callbacks take one argument, so each is wrapped to drop the product id that
        // the listener passes as its second argument.
        SetPurchasingCallbacks((t, id) => purchaseStarted(t), purchaseCallback, (s, id) => purchaseCanceled(s), (s, id) => purchaseFailed(s));
        // The callbacks are set first because BuyProductID can report a failure synchronously.
        listener.BuyProductID(productId);
    }

    #endregion

    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!listener.IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            var apple = listener.m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases are available to be restored.
            });
        }
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
        }
    }

    internal string DeveloperPayload
    {
        get
        {
            // Joins the current account id and ThapPoint balance with an underscore;
            // ProcessPurchase sends it only with Google Play receipts.
            return AccountPortal.CurrentAccountID + "_" + AccountPortal.CurrentAccountThapPoint;
        }
    }

    int instanceid;

    /// <summary>
    /// Replaces any previously stored set, so only the latest purchase's callbacks are reachable
    /// from the listener.
    /// </summary>
    public void SetPurchasingCallbacks(   Action<DatabaseHubTransaction, string> purchaseStarted
                                        , Action<RedeemResponse> purchaseCallback
                                        , Action<string, string> purchaseCanceled
                                        , Action<string, string> purchaseFailed)
    {
        this.instanceid = gameObject.GetInstanceID();

        this._purchaseStarted = purchaseStarted;
        this._purchaseCallback = purchaseCallback;
        this._purchaseCanceled = purchaseCanceled;
        this._purchaseFailed = purchaseFailed;
    }

    void OnDestroy()
    {
        // Drops the caller delegates when the object is destroyed; the shared listener still keeps
        // its reference to this shop.
        _purchaseStarted = null;
        _purchaseCallback = null;
        _purchaseCanceled = null;
        _purchaseFailed = null;
    }

    public override void ConfirmRedeem(string productId)
    {
    }

    public override void Recover(List<string> productIds, Action<List<IAPProductRecoverInfo>> recoverStarting, Action<string> recoverFailed)
    {
        // On any player but iPhone GetHistory returns null, so recovery reports nothing there.
        IAPHistory.IAPHistoryRecord[] records = IAPHistory.GetHistory();
        if(records == null || records.Length == 0)
        {
            recoverStarting.Invoke(null);
        }
        else
        {
            List<IAPProductRecoverInfo> infos = new List<IAPProductRecoverInfo>();
            foreach (IAPHistory.IAPHistoryRecord record in records)
            {
                // Carries the history record itself alongside its copied fields; signature,
                // originalJson and developerPayload stay unset.
                IAPProductRecoverInfo info = new IAPProductRecoverInfo
                {
                    productId = record.productId,
                    transactionId = record.transactionId,

                    receipt = record.receipt,

                    history = record
                };

                infos.Add(info);
            }

            // Hands over a non-empty list without deleting any history; entries are removed only
            // through IAPHistory.Complete.
            recoverStarting.Invoke(infos);
        }
    }

    public override void EndService()
    {
    }
}

/// <summary>
/// Receives Unity IAP events and forwards them to the shop it points at; its controller and
/// extension references stay null until OnInitialized.
/// </summary>
public class TPShop_Unity_StoreListener : IStoreListener
{
    internal TPShop_Unity shop;
    internal IStoreController m_StoreController;          // The Unity Purchasing system.
    internal IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    string kProductIDConsumable = "consumable";           // General handle for the consumable product.

    internal bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    internal void BuyProductID(string productId)
    {
        bool isSandboxTest = false;

        if (isSandboxTest)
        {
            if (IAPTable.Instance.IsThapPoint(productId))
            {
                string value = IAPTable.Instance.GetThappointTotal(productId);
                int total;
                if (int.TryParse(value, out total))
                {
                }
                else
                {
                    shop._purchaseFailed.Invoke("Invalid Bypass", productId);
                }
            }
            else if (IAPTable.Instance.IsVIP(productId))
            {
                string value = IAPTable.Instance.GetVIPTime(productId);
                int hours;
                if (int.TryParse(value, out hours))
                {
                }
                else
                {
                    shop._purchaseFailed.Invoke("Invalid Bypass", productId);
                }
            }

            return;
        }

        try
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);
                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    // Starting the purchase returns nothing; the outcome arrives later in
                    // ProcessPurchase or OnPurchaseFailed.
                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else
                {
                    // ... report the product look-up failure situation  
                    shop._purchaseFailed.Invoke("Product not available", productId);
                }
            }
            // Otherwise ...
            else
            {
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initiailization.
                shop._purchaseFailed.Invoke("Purchasing is not initialized", productId);
            }
        }
        catch (Exception e)
        {
            // Any exception during lookup or start is reported as a failure carrying its message
            // rather than thrown to the caller.
            shop._purchaseFailed.Invoke(e.Message, productId);
        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // The product receipt is the Unity IAP JSON wrapper: its Store field picks the branch
        // below, and Payload is the store's own receipt.
        JsonReceipt receipt = JsonUtility.FromJson<JsonReceipt>(args.purchasedProduct.receipt);

        IAPHistory.IAPHistoryRecord record = new IAPHistory.IAPHistoryRecord
        {
            transactionId = args.purchasedProduct.transactionID,
            productId = args.purchasedProduct.definition.storeSpecificId,
            receipt = receipt.Payload,
        };

        // Recorded before redeeming so the purchase can be recovered if redemption does not
        // finish; on players other than iPhone this stores nothing.
        IAPHistory.Pending(record);

        DatabaseHubTransaction purchaseTransaction = null;

        if (receipt.Store.Equals("AppleAppStore"))
        {
            // A successful Apple redeem removes the history entry; this path never calls
            // ConfirmPendingPurchase.
            purchaseTransaction = RedeemService.Purchase(receipt.TransactionID, args.purchasedProduct.definition.storeSpecificId, receipt.Payload, false, (RedeemResponse response) =>
            {
                shop._purchaseCallback.Invoke(response);

                if (response.ok == true)
                {
                    IAPHistory.Complete(record);
                    MeldaniaAnalyticsTagManager.TrackEventIOSGemAndIAPReceipt(response);
                }
                else
                {
                }
            });
        }
        else if (receipt.Store.Equals("GooglePlay"))
        {
            // The Google Play payload is itself JSON holding the purchase data and its signature,
            // and both are passed to RedeemService along with DeveloperPayload.
            AndroidReceipt androidReceipt = JsonUtility.FromJson<AndroidReceipt>(receipt.Payload);

            purchaseTransaction = RedeemService.Purchase(receipt.TransactionID, args.purchasedProduct.definition.storeSpecificId, receipt.Payload, androidReceipt.signature, androidReceipt.json, shop.DeveloperPayload, false, (RedeemResponse response) =>
            {
                shop._purchaseCallback.Invoke(response);

                if (response.ok == true)
                {
                    // Only a successful redeem confirms the pending purchase. After a failed one,
                    // Unity IAP keeps the purchase pending and delivers it to ProcessPurchase
                    // again on a later initialisation.
                    m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
                    MeldaniaAnalyticsTagManager.TrackEventAndroidGemAndIAPReceipt(response);
                }
                else
                {
                }
            });
        }

        // The transaction is null when the receipt's Store matches neither branch.
        shop._purchaseStarted.Invoke(purchaseTransaction, args.purchasedProduct.definition.storeSpecificId);

        // On iPhone the store transaction is finished at once, and the local history entry keeps
        // it recoverable. Elsewhere, returning Pending leaves it open until
        // ConfirmPendingPurchase.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return PurchaseProcessingResult.Complete;
        }

        return PurchaseProcessingResult.Pending;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A user cancel goes to the cancel callback, and every other reason is reported as a
        // failure; either way the reason's enum name is passed as text.
        if (failureReason == PurchaseFailureReason.UserCancelled)
        {
            shop._purchaseCanceled.Invoke(failureReason.ToString(), product.definition.storeSpecificId);
        }
        else
        {
            shop._purchaseFailed.Invoke(failureReason.ToString(), product.definition.storeSpecificId);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Both references are set before QueryCallback so that it sees an initialised controller.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        shop.QueryCallback();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // The controller is still null here, so QueryCallback answers the pending query with a
        // null list.
        shop.QueryCallback();
    }
}
