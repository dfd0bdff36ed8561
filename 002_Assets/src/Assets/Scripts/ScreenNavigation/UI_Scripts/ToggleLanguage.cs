/*
 * Marks a language option with a highlight and reports the change to analytics.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleLanguage : MonoBehaviour
{

    public bool isOn;

    public string id;
    public string name;


    public GameObject highlight;

    public OptionsScreen optionScreen;

    // Use this for initialization
    void Start()
    {

    }

    public void OnSelect()
    {

        // The event is sent before the highlight changes.
        MeldaniaAnalyticsTagManager.TrackEventChangeLanguage(id);

        // This only turns this entry on; it does not touch any other entry.
        SetToggle(true);

    }

    public void SetToggle(bool isActive)
    {

        isOn = isActive;

        highlight.SetActive(isActive);
    }
}
