/*
 * Shows a badge that names an artist or a music label and, once the user confirms, opens that
 * party's Facebook page. One of the two Set methods has to run before Go, because Go reads the
 * facebookId and displayName that they store. Go shows a confirmation dialog, records a counter
 * keyed by the page id, and then starts a coroutine. The coroutine tries the Facebook app first
 * and falls back to the website if the app did not take over.
 */
using UnityEngine;
using System;
using System.Collections;

public class FacebookBadge : MonoBehaviour
{
	public UILabel	label;
	string			facebookId;
	string			displayName;
	public UILabel facebookSignInText;


	bool			leftApp_temp;

	public void SetArtistFanpage(string productId)
	{
		facebookId = ProductsTable.Instance.GetArtistFanPage(productId);
		// With no fan page the badge destroys itself, so Go can never run with an empty id.
		if (String.IsNullOrEmpty(facebookId))
		{
			Destroy(gameObject);
			return;
		}
		
		string artistId = ProductsTable.Instance.GetArtistId(productId);
		displayName = ArtistsTable.Instance.GetArtistName(artistId);
		// A missing name shows as "-". The raw value, which may be empty, is still kept for the
		// dialog text.
		label.text = !String.IsNullOrEmpty(displayName) ? displayName : "-";
		
		UIHelper.AutoScaleLabel(label, 0.85f);
	}
	
	public void SetMusicLabelFanpage(string productId)
	{
		facebookId = ProductsTable.Instance.GetMusicLabelFanPage(productId);
		if (String.IsNullOrEmpty(facebookId))
		{
			Destroy(gameObject);
			return;
		}

		string labelId = ProductsTable.Instance.GetLabelId(productId);	
		displayName = MusicLabelsTable.Instance.GetMusicLabelName(labelId);
		label.text = !String.IsNullOrEmpty(displayName) ? displayName : "-";
		
		UIHelper.AutoScaleLabel(label, 0.85f);
	}
	
	public void Go()
	{
		facebookSignInText.text = Locale.Strings.FacebookSignIn;

		string commentAndroid = string.Empty;
		commentAndroid = Locale.Strings.visiFacebookFanPage_commentAndroid;

		string msg = Locale.Strings.visiFacebookFanPage;
		// XXXXX and YYYYY in the localized template are replaced by the page's name and the
		// Android note.
		msg = msg.Replace("XXXXX", displayName);
		msg = msg.Replace("YYYYY", commentAndroid);
		MsgBox.OKCancel(Locale.Strings.Facebook, msg, ()=>
												 {
													ActivityView.Show("Loading...");
													GenericCounter.Count
														("Facebook_" + facebookId,
														(ResponseBase r)=>
														{
															ActivityView.Hide();
															// The page only opens after the counter request
															// answers. The callback ignores the response, so a
															// failed count still opens it.
															StartCoroutine("OpenFacebookPage");
														});
												 });
	}

	private void OnApplicationPause(bool isPause)
	{
		if(isPause)
		{
			leftApp_temp = true;
		}	
	}
	private System.Collections.IEnumerator OpenFacebookPage()
	{
		Application.OpenURL("fb://profile/"+facebookId);
		yield return new WaitForSeconds(1.0f);
		if(!leftApp_temp)
		{
			Application.OpenURL("http://www.facebook.com/"+facebookId);
		}
		// The flag is cleared so that the next call starts fresh.
		leftApp_temp = false;
	}
}
