/*
 * Holds one event banner's data; BannerCall opens the event's web URL, and the first time the
 * banner becomes visible its image is downloaded and the loading icon hidden.
 */
using UnityEngine;

public class BannerItemControl : MonoBehaviour {

	public UITexture image;
	public GameObject loadingIcon;

	private EventData data;
	private FileManagerTransaction load;
	private bool alreadyVisible = false;


	public void SetUp (EventData data) {
		this.data = data;
	}

	void BannerCall () {
		Debug.Log ("Banner Item : " + data.id);
		Application.OpenURL(data.urlWeb);
	}

	/// <summary>
	/// Keeps the aspect ratio and fixes the shorter side at size: a local scale of 4 by 2 taken
	/// horizontally gives ratios 2 and 1, so size 150 yields 300 by 150.
	/// </summary>
	void MakePixelPerfectAtSize(UITexture sprite, float size, bool horizontal) 
	{
		float resultX = 0, resultY = 0;
		sprite.MakePixelPerfect();
		if (horizontal) {
			resultX = sprite.gameObject.transform.localScale.x / sprite.gameObject.transform.localScale.y;
			resultY = 1;
		}
		else {
			resultY = sprite.gameObject.transform.localScale.y / sprite.gameObject.transform.localScale.x;
			resultX = 1;
		}
		sprite.transform.localScale = new Vector3(resultX * size, resultY * size);
	}
	 
	void OnBecameVisible() {
		 Debug.Log ("Show : " + data.id);
		 // alreadyVisible stops later visibility changes from downloading again; on error the
		 // texture stays unset but resizing still runs and the loading icon is still hidden.
		 if (!alreadyVisible) {
			load = Download.GenericDownload (data.urlImage, true, delegate (FileManagerTransaction t) {
				if(!t.HasError) {
					image.mainTexture = t.www_downloadFile.textureNonReadable;
				} else {
					Debug.Log("Banner Error : " + data.id);
				}
				MakePixelPerfectAtSize(image, 150, true);
				t.Dispose();
				load = null;
				loadingIcon.SetActive(false);
				Debug.Log("Load Banner Done");
			});
		 }

		alreadyVisible = true;

		
	}


	void OnBecameInvisible() {
		Debug.Log ("Hide : " + data.id);
	}
}
