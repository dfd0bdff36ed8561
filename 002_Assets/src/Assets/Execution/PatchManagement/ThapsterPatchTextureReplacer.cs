/*
 * Works like the RawImage replacer but for a UITexture. The bundle is named by the lowercase
 * relativePath string, and the size is read from localScale, which
 * ThapsterTextureHelper.MakePixelPerfect writes.
 */
using System;
using UnityEngine;

/// <summary>
/// This script attached to object that want to sprite/texture image replacement
/// </summary>
public class ThapsterPatchTextureReplacer : MonoBehaviour {
    #region Imagepatch
    public string relativePath;
    public bool makePixelPerfect;
    public float maxWidth;
    public float maxHeight;
    public ScalingPoint texturePoint;

    public enum ScalingPoint
    {
        Center,
        Bottom
    }
    #endregion

    UITexture currentTexture;
    public bool disablePatch;

    void Start () {
        currentTexture = GetComponent<UITexture> ();
        AssetBundle bundle;
        // No swap happens unless the game is playing with a GlobalManager and a bundle exists for
        // the path. The texture must also have a name, exist in the bundle, and disablePatch must
        // be off.
        if (Application.isPlaying && GlobalManager.instance != null && GlobalManager.instance.assetBundle.TryGetValue (relativePath.ToLower(), out bundle)) {
            UITexture tex = GetComponent<UITexture> ();
            if (tex != null && !string.IsNullOrEmpty (tex.mainTexture.name) && bundle.LoadAsset (tex.mainTexture.name) != null && !disablePatch) {
                Texture image = bundle.LoadAsset (tex.mainTexture.name) as Texture;
                tex.mainTexture = image;
                currentTexture = tex;
            }
        }

        // fill out the paramenters for the pixelperfect
        if (makePixelPerfect) {
            float expectedX = maxWidth;
            float expectedY = maxHeight;
            // Scale stands for pixel size here, because the helper writes the fitted size into
            // localScale.
            float defaultScaleY = currentTexture.transform.localScale.y;

            ThapsterTextureHelper.MakePixelPerfect (currentTexture.gameObject, ref expectedX, ref expectedY);

            //If texturePoint = Bottom -> Make texture align bottom 
            if (texturePoint == ScalingPoint.Bottom) {
                Vector3 texturePos = currentTexture.transform.localPosition;
                // Moving by half the height change keeps the bottom edge fixed for a centred
                // pivot: growing from 80 to 100 moves the image up 10.
                float currentYDif = Mathf.Abs ((defaultScaleY - expectedY) / 2);
                //Set position
                if (defaultScaleY > expectedY) {
                    texturePos.y -= currentYDif;
                } else {
                    texturePos.y += currentYDif;
                }
                currentTexture.transform.localPosition = texturePos;
            }
        }
    }
}
