/*
 * Defines the contract every store back end implements, namely initialise, query, purchase,
 * confirm, recover and shut down, each reporting through callbacks. It also defines the product
 * and recovery records that those callbacks carry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TPShopBase : MonoBehaviour
{
    public abstract void InitializeService(Action<bool, string> callback);
    public abstract void QueryProducts(List<string> productIds, Action<List<IAPProductInfo>, bool> callback);
    public abstract void Purchase(string productId, Action<DatabaseHubTransaction> purchaseStarted, Action<RedeemResponse> purchaseCallback, Action<string> purchaseCanceled, Action<string> purchaseFailed);
    public abstract void ConfirmRedeem(string productId);
    public abstract void Recover(List<string> productIds, Action<List<IAPProductRecoverInfo>> recoverStarting, Action<string> recoverFailed);
    public abstract void EndService();
}

/// <summary>
/// Fields are filled by the back end; name may stay null, as TPShop_Sandbox leaves it unset.
/// </summary>
public struct IAPProductInfo
{
    public string name;
    public string productId;
    public string priceStr;
    public string currencyCode;

    /// <summary>
    /// Not stored: each read asks IAPTable about productId, so the answer follows the current
    /// table.
    /// </summary>
    public bool isThapPoint
    {
        get
        {
            return IAPTable.Instance.IsThapPoint(productId);
        }
    }

    public bool isVIP
    {
        get
        {
            return IAPTable.Instance.IsVIP(productId);
        }
    }
}

public struct IAPProductRecoverInfo
{
    public string productId;
    public string transactionId;
    public string receipt;
    public string signature;
    public string originalJson;
    public string developerPayload;
    /// <summary>
    /// The local history record this entry was built from, set by TPShop_Unity.Recover.
    /// </summary>
    public IAPHistory.IAPHistoryRecord history;

    public bool isThapPoint
    {
        get
        {
            return IAPTable.Instance.IsThapPoint(productId);
        }
    }

    public bool isVIP
    {
        get
        {
            return IAPTable.Instance.IsVIP(productId);
        }
    }
}
