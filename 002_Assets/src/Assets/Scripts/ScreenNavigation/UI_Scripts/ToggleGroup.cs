/*
 * Keeps a single selection among registered ToggleCountry entries and reports the selected id.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleGroup : MonoBehaviour {

	List<ToggleCountry> toggleList;

	ToggleCountry selectingToggle;

	public void AddToggle(ToggleCountry toggle){
		if (toggleList == null) {
			// The list is created on the first registration.
			toggleList = new List<ToggleCountry> ();
		}

		toggleList.Add (toggle);

	}

	public void SetToggleOn(ToggleCountry toggle){

		// Every other entry is switched off. If the toggle passed in is not registered, all
		// entries turn off and the previous selection is kept.
		foreach (ToggleCountry t in toggleList) {
			if (t == toggle) {
				t.SetToggle(true);
				selectingToggle = t;
			} else {
				t.SetToggle (false);
			}
		}

	}

	public string GetSelectingToggle(){
		if (selectingToggle != null) {
						return selectingToggle.id;
				} else {
						return null;
				}
	}
}
