/*
 * Groups the display surface, downloaded texture and close button of one image ad so that Destroy
 * can release them together.
 */
using UnityEngine;

public class ZendaToImageScreen
{
    internal GUITexture displaySurface;
    internal Texture2D loadedImage;

    internal ZendaToPlayerUIComponent closeButton;

    internal void Destroy()
    {
        displaySurface = null;

        if (loadedImage != null)
        {
            GameObject.Destroy(closeButton);
            GameObject.Destroy(loadedImage);
            loadedImage = null;
        }
    }
}
