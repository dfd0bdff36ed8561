/*
 * Runs a country-selection screen with two panels: one shows a detected country and flag, the
 * other shows a list of selectable flags. Start shows the first panel, sets the detected entry and
 * fills the list with twelve entries named "Country 0" to "Country 11", all using the same
 * texture. Entries are cloned from a template. Selection is read back through the ToggleGroup.
 */
using UnityEngine;

public class LocaleScreen : MonoBehaviour {

	public GameObject firstScene;
	public GameObject selectionScene;

	public GameObject uiCountry;

	public ToggleGroup toggleGroup;

	public UITexture detectedCountryFlag;
	public UILabel detectedCountryName;

	public GameObject flagContentParent;
	public GameObject flagContent;

	public Texture tex;
	// Use this for initialization
	void Start () {
        firstScene.SetActive(true);
        selectionScene.SetActive(false);
		uiCountry.SetActive(false);

		SetDetectedFlag ("Country Detected", tex);

		for (int i = 0 ;i<12;i++){
			AddFlag("Country " + i, tex);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void SetDetectedFlag(string name, Texture tex){ //detecting message and flag
		detectedCountryName.text = name;
        // A null texture leaves the flag's current texture unchanged.
        if (tex != null)
        {
            detectedCountryFlag.mainTexture = tex;
        }
	}

	public void OnClick_OK(){
	}

	/// <summary>
	/// Switches from the detected-country panel to the selection panel and the country UI.
	/// </summary>
	public void OnClick_SelectAnother(){
        firstScene.SetActive(false);
        selectionScene.SetActive(true);
		uiCountry.SetActive(true);

	}

	public void OnClick_SelectAnother_OK(){ // select another ok

		// Returns null when no entry has been selected.
		string id = toggleGroup.GetSelectingToggle ();
	}

	public void AddFlag(string name, Texture tex)
    {
		// The clone is activated explicitly, so the template itself can stay inactive in the
		// scene.
		GameObject obj = (GameObject)Instantiate(flagContent);
		obj.SetActive(true);
		// Passing false keeps the local transform, so the clone is laid out inside the parent's
		// table.
		obj.transform.SetParent(flagContentParent.transform, false); 
        
		// This sets the ToggleCountry field, which hides the inherited Object.name, so the
		// GameObject's own name is unchanged.
		obj.GetComponent<ToggleCountry>().name=name;
		
		// Asks the UITable to lay out its children again so the new entry takes its place.
		flagContentParent.GetComponent<UITable>().repositionNow = true;

        if (tex != null)
        {
            obj.GetComponentInChildren<UITexture>().mainTexture = tex;
        }
        
		obj.GetComponentInChildren<UILabel>().text = name;
	}
}
