/*
 * Plain holder of three public purchase counters, with no behaviour of its own.
 */
using UnityEngine;

public class EasyShopSession
{
    public int successfulPurchaseCount;
    public int successUpgradePurchaseCount;
    public int successItemPurchaseCount;
}
