/*
 * One selectable YouTube quality entry: it shows the preset's key, tagged HD when the preset is
 * HD, and a check mark on the entry the player will actually get. Clicking stores the preference,
 * refreshes every entry in the scene and then lets the owning widget react.
 */
using UnityEngine;

/// <summary>
/// Sets the selected youtube quality, also fires the event to refresh the widget UI
/// </summary>
public class YoutubeQualityItem : MonoBehaviour
{
    [HideInInspector]
    public YoutubeQualityWidget widget;
    public string qualityType;
    public UILabel label;
    public UISprite check;
    public VipSprite vipSprite;

    void Awake()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        YoutubeQualityPreset selected = YoutubeQualityPreset.Get(qualityType);
        string text = selected.key;
        if (selected.isHd)
        {
            text += " [FF3535]HD";
        }

        label.text = text;
        // Compares against the preferred preset after VIP eligibility is applied, so an ineligible
        // preference checks the preset it resolves to.
        check.enabled = (selected == VIPPrivilege.GetEligibleYoutubeQuality(YoutubeQualityPreset.Get(Options.PreferredYoutubeQuality)));

        if (vipSprite != null)
        {
            vipSprite.UpdateUI();
        }
    }

    void Click()
    {
        string loadedLevelName = Application.loadedLevelName;
        if (loadedLevelName == "SongSelectScreen")
        {
            MeldaniaAnalyticsTagManager.TrackEventPreGameVideoResoution(qualityType);
        }
        else if (loadedLevelName == "GamePlayScreen")
        {
            MeldaniaAnalyticsTagManager.TrackEventYoutubeQualityChange(qualityType);
        }

        Options.PreferredYoutubeQuality = qualityType;

        var items = FindObjectsOfType<YoutubeQualityItem>();
        foreach (var item in items)
        {
            item.UpdateUI();
        }
        // Called last, after the preference is already saved.
        widget.OnWidgetItemClick(this);
    }
}
