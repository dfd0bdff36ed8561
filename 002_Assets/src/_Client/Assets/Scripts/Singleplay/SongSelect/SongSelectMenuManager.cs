using System;
using UnityEngine;

// The song-select side menu: opens the YouTube song request, or the event that an ad creative shows.
public class SongSelectMenuManager : MonoBehaviour {
    string eventSocialId;
    string eventUrl;

    // Shows the event's cached image on its menu entry; the entry then opens its fan page or link.
    public void SetEventIcon(UITexture texture, UILabel label, ZendaToContent content, string socialId, string url, Action loaded) {
        eventSocialId = socialId;
        eventUrl = url;
        content.Load(www => {
            texture.mainTexture = www.textureNonReadable;
            texture.MakePixelPerfect();
            if (loaded != null) {
                loaded();
            }
        });
    }

    public void OnMenuClick(SongSelectMenu menu) {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        if (menu.type == SongSelectMenuType.YoutubeRequest) {
            GlobalManager.instance.CreateYoutubeRequest();
        } else if (!string.IsNullOrEmpty(eventSocialId)) {
            ExternalApp.OpenFanpage(eventSocialId, null);
        } else if (!string.IsNullOrEmpty(eventUrl)) {
            Application.OpenURL(eventUrl);
        }
    }
}
