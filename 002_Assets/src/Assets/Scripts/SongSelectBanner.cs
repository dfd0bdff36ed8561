/*
 * Shows a banner texture on the song select screen; clicking it opens a message box.
 */
using UnityEngine;

public class SongSelectBanner : MonoBehaviour
{
    public UITexture texture;

    public void SetTexture(Texture texture)
    {
        this.texture.mainTexture = texture;
    }

    void Click()
    {
        MsgBox.OK("Click", "Click", null);
    }
}
