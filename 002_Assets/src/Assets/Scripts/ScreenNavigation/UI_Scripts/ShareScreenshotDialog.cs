using System.Collections;
using UnityEngine;

// Offers to share the screen: a screenshot taken as the dialog opens, shared through the Facebook share dialog.
public class ShareScreenshotDialog : MonoBehaviour
{
	public static ShareScreenshotDialog instance;

	public UITexture preview;

	Texture2D screenshot;

	public static void Show()
	{
		if (instance == null)
		{
			instance = GlobalManager.instance.CreateShareScreenshot();
		}
	}

	void Awake()
	{
		instance = this;
		StartCoroutine(Capture());
	}

	IEnumerator Capture()
	{
		yield return new WaitForEndOfFrame();
		screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenshot.Apply();
		preview.mainTexture = screenshot;
	}

	void Share()
	{
		GlobalManager.instance.CreateFacebookShareDialog();
		ForceStop();
	}

	// Closes the dialog without sharing.
	public void ForceStop()
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		Destroy(screenshot);
	}
}
