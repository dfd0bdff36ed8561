/*
 * Caches a product's store link and display name in Setup, which must run before Go. Go confirms
 * with the player, puts the name into the localized message, counts the click by product id and
 * opens the link in the count callback.
 */
using UnityEngine;
using System;

public class iTunesBadge : MonoBehaviour {

	private string productId;
	private string itunesURL;
	private string displayName;

	public void Setup (string productId) {
		this.productId = productId;
		this.itunesURL = ProductsTable.Instance.GetITunesURL(productId);
		this.displayName = ProductsTable.Instance.GetDisplayName(productId);
	}
	
	public void Go()
	{
		string msg = Locale.Strings.iTunes_msg;
		msg = msg.Replace("XXXXX", displayName);
		MsgBox.OKCancel(Locale.Strings.iTunes, msg, ()=>{
		
			ActivityView.Show("Loading...");
			GenericCounter.Count("iTunes_"+productId, (r)=>{
				
				ActivityView.Hide();
				
				Application.OpenURL(itunesURL);
			});
		});
	}
}
