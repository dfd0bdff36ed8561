/*
 * Displays one purchasable point package: its name, its base and bonus points, and its local
 * price. A tap calls PurchaseCall, which hands the stored IAP id back to the callback supplied in
 * SetIAPItem, so SetIAPItem must run first.
 */
using UnityEngine;
using System;

public class TPPackageControl : MonoBehaviour
{
	public UILabel				packageName;
	public UILabel 				thappointBase;
	public UILabel 				thappointExtra;
	public UILabel				price;
	
	Action<string> purchaseCallback;
	string IAPId;
	
	public void SetIAPItem(string IAPId, string priceStr, string currencyCode, Action<string> purchaseCallback)
	{
		this.purchaseCallback = purchaseCallback;
		this.IAPId = IAPId;
		string PackageName = IAPTable.Instance.GetName(IAPId);
		string ThappointBase = IAPTable.Instance.GetThappointBase(IAPId);
		string ThappointExtra = IAPTable.Instance.GetThappointExtra(IAPId);
		
		packageName.text = PackageName;
		thappointBase.text = "[52F3FF]"+ThappointBase+" TP";
		
		// A bonus of exactly "0" hides the bonus label.
		if (ThappointExtra == "0")
		{
			thappointExtra.enabled = false;
		}
		else
		{
			thappointExtra.text = "[66FF99]+"+ThappointExtra+" Bonus TP";
		}
		
		// Only USD is replaced by a symbol. Other codes are prefixed as given, so "EUR" and "4.99"
		// give "EUR4.99".
		if (currencyCode == "USD")
		{
			currencyCode = "$";
		}

        // With no price string the label is left empty rather than showing a currency alone.
        price.text = String.IsNullOrEmpty(priceStr) ? string.Empty : "[FFF380]"+currencyCode+priceStr;
	}
	
	public void PurchaseCall()
	{
		purchaseCallback(IAPId);
	}
}
