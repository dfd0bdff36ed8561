/*
 * UpdateUI hides the picture and downloads the connected account's Facebook picture, showing it on
 * success.
 */
using UnityEngine;

// The signed-in player's Facebook picture; hidden while no Facebook account is connected.
public class ProfilePicture : MonoBehaviour
{
    public UITexture picture;

    FileManagerTransaction download;

    public void UpdateUI()
    {
        string facebookId = AccountPortal.CurrentAccountConnectedFacebookID;
        picture.enabled = false;
        // While a download runs, a second call only hides the picture; the running download shows
        // it again when it succeeds.
        if (download != null || string.IsNullOrEmpty(facebookId))
            return;
        download = Download.FacebookProfilePicture(facebookId, true, true, false, (t) =>
        {
            if (!t.HasError && picture != null)
            {
                picture.mainTexture = t.www_downloadFile.textureNonReadable;
                picture.enabled = true;
            }
            t.Dispose();
            download = null;
        });
    }
}
