/*
 * Each SetFacebookId hides the picture and aborts any earlier download, so a late picture for a
 * previous id never shows. An empty id leaves the picture hidden.
 */
using UnityEngine;

// The Facebook picture of a leaderboard row; hidden for players without Facebook.
public class LeaderboardItemIcon : MonoBehaviour
{
    public UITexture picture;

    FileManagerTransaction download;

    public void SetFacebookId(string facebookId)
    {
        picture.enabled = false;
        if (download != null)
        {
            download.Abort();
            download = null;
        }
        if (string.IsNullOrEmpty(facebookId))
            return;
        download = Download.FacebookProfilePicture(facebookId, false, false, false, (t) =>
        {
            // The texture may be gone by the time the download ends, so it is checked first.
            if (!t.HasError && picture != null)
            {
                picture.mainTexture = t.www_downloadFile.textureNonReadable;
                picture.enabled = true;
            }
            t.Dispose();
            download = null;
        });
    }

    void OnDestroy()
    {
        if (download != null)
            download.Abort();
    }
}
