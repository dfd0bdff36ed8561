/*
 * Collapsible picker showing the current YouTube quality: clicking the collapsed view expands it
 * and raises Toggled, and an item click collapses it again after refreshing the labels. When the
 * clicked preset is not eligible under VIP privileges it shows a VIP info dialog and passes it to
 * VIPInfoDialogOpened subscribers.
 */
using System;
using UnityEngine;

public class YoutubeQualityWidget : MonoBehaviour
{
    public UILabel activeLabel;
    public GameObject onRoot;
    public GameObject offRoot;
    public UILabel activeLabelOption;    
    public UISprite activeLabelIcon;
    
    public event Action<bool> Toggled;
    public event Action<VIPInfoDialog> VIPInfoDialogOpened;

    /// <summary>
    /// Mirrors which root is active; read through IsToggledOn.
    /// </summary>
    bool isOn = false;

    void Awake()
    {
        ToggleOff();
        UpdateUI();
    }

    void UpdateUI()
    {
        // The shown quality is the preferred one after eligibility is applied, not the raw
        // preference.
        SelectedQuality = VIPPrivilege.GetEligibleYoutubeQuality(YoutubeQualityPreset.Get(Options.PreferredYoutubeQuality));
        string text = SelectedQuality.key;
        // The optional option label gets the key without the HD tag.
        if (activeLabelOption != null) {
            activeLabelOption.text = text;
        }
        if (SelectedQuality.isHd)
        {
            text += " [FF3535]HD";
        }

        activeLabel.text = text;

        var items = FindObjectsOfType<YoutubeQualityItem>();
        foreach (var item in items)
        {
            item.UpdateUI();
        }
    }

    void Off_Click()
    {
        ToggleOn();
        UpdateUI();
    }

    public YoutubeQualityPreset SelectedQuality { get; private set; }

    public bool IsToggledOn
    {
        get { return isOn; }
    }
    void ToggleOn()
    {
        isOn = true;
        onRoot.SetActive(true);
        offRoot.SetActive(false);
        if (Toggled != null) Toggled(isOn);
    }

    void ToggleOff()
    {
        isOn = false;
        onRoot.SetActive(false);
        offRoot.SetActive(true);
        if (Toggled != null) Toggled(isOn);
    }

    internal void OnWidgetItemClick(YoutubeQualityItem item)
    {
        var preset = YoutubeQualityPreset.Get(item.qualityType);
        if (!VIPPrivilege.IsYoutubeQualityEligible(preset))
        {
            // The dialog's second argument embeds the current scene name.
            var dialog = VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.HDVideo, "VideoResolution_" + Application.loadedLevelName);
            if(dialog != null && VIPInfoDialogOpened != null) VIPInfoDialogOpened(dialog);
        }
        UpdateUI();
        // Collapses after every item click, whether or not the dialog was shown.
        ToggleOff();    
    }
}
