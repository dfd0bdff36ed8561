/*
 * Marks one selectable country entry. It registers itself with its ToggleGroup on Awake and, when
 * selected, asks the group to switch it on and the others off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleCountry : MonoBehaviour {

	public bool isOn;

	public string id;
	public string name;

	public ToggleGroup toggleGroup;

	public GameObject highlight;

	// Use this for initialization
	void Awake () {
		if (toggleGroup != null)
		{
			toggleGroup.AddToggle (this);
		}
	}

	public void OnSelect(){
		if (toggleGroup != null)
		{
			toggleGroup.SetToggleOn (this);
		}
	}

	public void SetToggle(bool isActive){
		isOn = isActive;

		// The highlight object is the visible sign of the on state.
		highlight.SetActive (isActive);


	}
}
