/*
 * Answers the store contract from local data only: initialisation succeeds at once, product
 * queries are answered from IAPTable rows, and recovery always reports nothing to recover.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TPShop_Sandbox : TPShopBase
{
    public override void InitializeService(Action<bool, string> callback)
    {
        callback.Invoke(true, null);
    }

    public override void QueryProducts(List<string> productIds, Action<List<IAPProductInfo>, bool> callback)
    {
        List<IAPProductInfo> products = new List<IAPProductInfo>();

        foreach (DdbItem ddbItem in IAPTable.Instance.ddbTable.Items)
        {
            string productId = ddbItem.GetAttribute("IAPId");

            // Only rows whose IAPId was requested are returned, in table order; requested ids with
            // no row are simply absent from the result.
            if (productIds.Contains(productId) == false)
            {
                continue;
            }

            IAPProductInfo productInfo = new IAPProductInfo();
            productInfo.productId = productId;
            // Every price is the Price_US attribute labelled USD, and name is left unset.
            productInfo.priceStr = ddbItem.GetAttribute("Price_US");
            productInfo.currencyCode = "USD";
            products.Add(productInfo);
        }

        callback.Invoke(products, false);
    }

    public override void Purchase(string productId, Action<DatabaseHubTransaction> purchaseStarted, Action<RedeemResponse> purchaseCallback, Action<string> purchaseCanceled, Action<string> purchaseFailed)
    {
    }

    public override void Recover(List<string> productIds, Action<List<IAPProductRecoverInfo>> recoverStarting, Action<string> recoverFailed)
    {
        // A null list means nothing to recover, matching TPShop_Unity.Recover when no history
        // exists.
        recoverStarting.Invoke(null);
    }

    public override void ConfirmRedeem(string productId)
    {

    }

    public override void EndService()
    {
        
    }
}
