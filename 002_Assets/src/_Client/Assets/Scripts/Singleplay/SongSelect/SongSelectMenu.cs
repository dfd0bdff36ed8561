/*
 * Runs one top-menu button that passes clicks to its parent SongSelectMenuManager. A
 * YouTube-request button hides itself outside YouTube mode. An Event button caches an ad for the
 * top-menu event location, and ShowEvent either shows the placement or ends the session. Update
 * waits for the creative, logs the show once and has the manager set the icon and label. Click,
 * and later OnDestroy, log events, and OnDestroy also ends the sessions.
 */
using UnityEngine;


public class SongSelectMenu : MonoBehaviour {
    private SongSelectMenuManager manager;
    public SongSelectMenuType type;

    private AdNetworkSession eventAd;
    private bool IsZendaToEventShown;
    private ZendaToPlacement placement;
    private bool clickEventOnce;

    public bool setSound = true;

    private void Awake() {
        if(type == SongSelectMenuType.YoutubeRequest && this.gameObject != null && TheGame.GameMode != TheGameMode.YouTube) {
            this.gameObject.SetActive(false);
        }

        manager = GetComponentInParent<SongSelectMenuManager>();

        if(type == SongSelectMenuType.Event && this.gameObject != null) {
            // ShowEvent runs when the cache callback fires.
            eventAd = AdNetwork.CacheAd(AdLocation.TopMenuEvent, false, () => {
                ShowEvent();
            });
        }
    }

    void ShowEvent() {
        // Only a placement from that network type is shown; any other result ends the session and
        // clears eventAd.
        if(eventAd != null && eventAd.ActivePlacement != null && eventAd.ActiveNetwork != null && eventAd.ActiveNetwork.AdNetworkType == AdNetworkType.ZendaTo) {
            placement = (ZendaToPlacement)eventAd.ActivePlacement;
            placement.internalShow();
            placement.Unhide();
        } else if(eventAd != null) {
            eventAd.EndSession();
            eventAd = null;
        }
    }

    void Update() {
        // Runs once, after the creative is ready. It uses the first content item and the "fbogid",
        // "url" and "label" metadata keys; a missing key leaves its value null.
        if(!IsZendaToEventShown && placement != null && placement.session != null && placement.session.IsCreativeReady) {
            ZendaToEventLogger.Log(new ZendaToEventsRecord(placement.session, placement.placementId, new string[] { "Show", "ShowImage" }));

            ZendaToContent content = placement.session.AdCreative.Contents[0];
            string url, socialId;
            placement.session.AdCreative.MetaData.TryGetValue("fbogid", out socialId);
            placement.session.AdCreative.MetaData.TryGetValue("url", out url);
            string label;
            placement.session.AdCreative.MetaData.TryGetValue("label", out label);
            
            UITexture texture = GetComponentInChildren<UITexture>(true);
            UILabel labelText = GetComponentInChildren<UILabel>(true);
            BoxCollider col = GetComponentInChildren<BoxCollider>();
            UITable table = GetComponentInParent<UITable>();
            TweenScale animate = GetComponent<TweenScale>();
            
            labelText.text = label;
            if(texture != null) {
                // Once the icon is set, the collider is sized to the texture's height plus the
                // label's height, both are shown, the parent table is repositioned and the scale
                // tween starts.
                manager.SetEventIcon(texture, labelText, content, socialId, url, () => {
                    col.size = new Vector3(texture.transform.localScale.x, texture.transform.localScale.y + labelText.transform.localScale.y, 1);
                    texture.gameObject.SetActive(true);
                    labelText.gameObject.SetActive(true);
                    table.Reposition();

                    animate.enabled = true;
                });
            }

            IsZendaToEventShown = true;
        }
    }

    void Click() {
        if(IsZendaToEventShown) {
            // The first click also logs the unique click events; later clicks log only the plain
            // ones.
            if(!clickEventOnce) {
                clickEventOnce = true;
                ZendaToEventLogger.Log(new ZendaToEventsRecord(placement.session, placement.placementId, new string[] { "Click_ImageLink", "Click", "Click_Unique", "Click_ImageLink_Unique" }));
            } else {
                ZendaToEventLogger.Log(new ZendaToEventsRecord(placement.session, placement.placementId, new string[] { "Click_ImageLink", "Click" }));
            }
        }

        // The manager is told about every click, whether or not an event is shown.
        manager.OnMenuClick(this);
    }

    /// <summary>
    /// The close is logged only if the event was shown; both the ad session and the placement's
    /// session are then ended.
    /// </summary>
    void OnDestroy() {
        if(eventAd != null) {
            if(IsZendaToEventShown) {
                ZendaToEventLogger.Log(new ZendaToEventsRecord(placement.session, placement.placementId, new string[] { "Close", "Close_Exit" }));
            }
            eventAd.EndSession();
        }

        if(placement != null && placement.session != null) {
            placement.session.EndSession();
        }
    }
}
