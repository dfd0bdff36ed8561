/*
 * Slides a label panel in from the right when a SetNote group starts, and out when the group fails
 * or succeeds. On a success while alive, the panel shows "+bonus" for 2 seconds before sliding
 * out. Update moves the panel at 700 units per second between x = 150 (hidden) and 0 (shown),
 * driven by the showing and hiding flags.
 */
using UnityEngine;

public class InGameFeverAnnotation : MonoBehaviour
{
	public GameObject root;
	public UILabel label;
	const float xOffset = 150f;

	bool showing = false;
	bool shown = false;

	bool hiding = false;
	bool hidden = false;

	void Awake()
	{
		root.SetActive (false);
	}

	void Start()
	{
		// These are static events, so they are subscribed here and removed in OnDestroy to avoid
		// calls into a destroyed object.
		SetNote.OnStart += HandleOnStart;
		SetNote.OnFail += HandleOnFail;
		SetNote.OnSuccess += HandleOnSuccess;
	}	

	public void Show(string text)
	{
		label.text = text;

		showing = true;
		shown = false;

		hiding = false;
		hidden = false;

		root.SetActive (true);
		root.gameObject.transform.localPosition = new Vector3 (xOffset,0f,0f); 
		// Cancels a pending delayed hide so it cannot cut short this new show.
		CancelInvoke ("StartHiding");
	}

	public void Hide (string text = null, float startHidingIn = 0f)
	{
		if (string.IsNullOrEmpty (text)) {
			label.text = string.Empty;
		} else {
			label.text = text;
		}
		// A delay of zero hides at once; any other delay replaces a previously scheduled hide.
		if (startHidingIn == 0f)
		{
			StartHiding ();

		}
		else
		{
			CancelInvoke ("StartHiding");
			Invoke ("StartHiding", startHidingIn);
		}
	}

	void StartHiding()
	{
		showing = false;
		shown = false;

		hiding = true;
		hidden = false;
	}

	void Update()
	{
		if (showing)
		{
			float currentXPos = root.gameObject.transform.localPosition.x;
			currentXPos -= Time.deltaTime * 700f;
			// Starting from 150 at 700 per second, the panel reaches 0 in about 0.21 s and is
			// clamped there while showing stays set.
			if (currentXPos <= 0)
			{
				currentXPos = 0f;
				shown = true;
			}
			root.gameObject.transform.localPosition = new Vector3(currentXPos, 0f, 0f);
		}
		else if (hiding)
		{

			float currentXPos = root.gameObject.transform.localPosition.x;
			currentXPos += Time.deltaTime * 700f;
			if (currentXPos >= xOffset)
			{
				currentXPos = xOffset;
				hidden = true;
			}
			root.gameObject.transform.localPosition = new Vector3(currentXPos, 0f, 0f);
		}
	}

	void HandleOnStart (SetNote.SetNoteGroup obj)
	{
		Show ("Fever");
	}

	void HandleOnFail (SetNote.SetNoteGroup obj)
	{
		Hide ();
	}

	void HandleOnSuccess (SetNote.SetNoteGroup obj)
	{
		if (SetNote.Current.IsDead == true)
		{
			Hide ();
		} 
		else
		{
			// Each bonus is truncated to int before adding, so 12.7 and 3.4 show as "+15".
			Hide ("+" + ((int)obj.result_completionBonus + (int)obj.result_performanceBonus), 2f);
		}
	}

	void OnDestroy()
	{
		SetNote.OnStart -= HandleOnStart;
		SetNote.OnFail -= HandleOnFail;
		SetNote.OnSuccess -= HandleOnSuccess;
	}
}
