/*
 * Stores a product's video id and display name in Setup. Go asks the player to confirm, counts the
 * click under a key built from the id, and opens the video page once that count call reports back.
 */
using UnityEngine;
using System;

public class YouTubeBadge : MonoBehaviour {

	private string youtubeId;
	private string displayName;
	
	
	public void Setup (string productId) {
		youtubeId = ProductsTable.Instance.GetYouTubeVideoId(productId);
		displayName = ProductsTable.Instance.GetDisplayName(productId);
	}

	public void Go()
	{
		string msg = Locale.Strings.YouTube_msg;
		msg = msg.Replace("XXXXX", displayName);
		MsgBox.OKCancel(Locale.Strings.YouTube, msg, ()=>{
		
			ActivityView.Show("Loading...");
			GenericCounter.Count("Youtube_"+youtubeId, (r)=>{
				
				ActivityView.Hide();
				
				Application.OpenURL("http://www.youtube.com/watch?v="+youtubeId);
			});
		});
	}
}
