/*
 * Shows a product header with an icon, name and description; Awake blanks it, and SetData fills it
 * and hides the whole object when the filter is All.
 */
using UnityEngine;

public class MessageProductControl : MonoBehaviour {

	public UISprite icon;
	public UILabel name;
	public UILabel description;
	public UITiledSprite background;

	void Awake()
	{
		icon.gameObject.SetActive (false);
		name.text = string.Empty;
		description.text = string.Empty;

	}

	public void SetData(SongFilter filter, string name, string description, string spriteName)
	{
		icon.gameObject.SetActive (true);
		this.name.text = name;
		this.description.text = description;

		// An empty sprite name keeps whatever sprite was set before.
		if(!string.IsNullOrEmpty(spriteName))
		{
			icon.spriteName = spriteName;
		}
		
		if (filter == SongFilter.All) {
			this.gameObject.SetActive (false);
		} else {
			this.gameObject.SetActive (true);
		}
	}
}
