/*
 * Sets the sibling UILabel's text once from localeKey, using the colour-string lookup when
 * richText is set and a run of # when the lookup is null or empty, then removes itself.
 */
using UnityEngine;

public class UILabelLocale : MonoBehaviour {

	public string localeKey;
	public bool richText ;

	void Start () {

		UILabel label = this.gameObject.GetComponent<UILabel> ();

		if (label != null) { 
			if (richText) { 
				label.text = string.IsNullOrEmpty (Locale.GetColorString (localeKey)) ? "#######" : Locale.GetColorString (localeKey);
			} else {
				label.text = string.IsNullOrEmpty (Locale.GetString (localeKey)) ? "#######" : Locale.GetString (localeKey); 
			}
		}
		Destroy(this);
	}
}
