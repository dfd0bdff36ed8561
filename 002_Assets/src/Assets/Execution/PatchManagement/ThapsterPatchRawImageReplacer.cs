/*
 * At start, swaps a RawImage's texture for the texture of the same name in the patch bundle
 * selected by relativePath. It can then resize the image to fit within maxWidth by maxHeight at
 * its native aspect ratio, keeping the bottom edge in place when texturePoint is Bottom.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used for replace the sprite of icon
/// </summary>
public class ThapsterPatchRawImageReplacer : MonoBehaviour {
    #region Imagepatch
    public ThapsterPatchConfig.PatchBundleName relativePath;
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

    UnityEngine.UI.RawImage currentTexture;
    public bool disablePatch;

    void Start () {
        currentTexture = GetComponent<UnityEngine.UI.RawImage>();

        AssetBundle bundle;
        // The swap requires play mode, a GlobalManager, a bundle under the enum member's name, a
        // current texture with a name that exists in that bundle, and disablePatch off. If any of
        // these fails, the original texture stays.
        if (Application.isPlaying && GlobalManager.instance != null && GlobalManager.instance.assetBundle.TryGetValue (relativePath.ToString(), out bundle) && currentTexture != null &&
            !string.IsNullOrEmpty (currentTexture.texture.name) && bundle.LoadAsset (currentTexture.texture.name) != null && !disablePatch)
        {
            Texture image = bundle.LoadAsset (currentTexture.texture.name) as Texture;
            currentTexture.texture = image;
        }
        // fill out the paramenters for the pixelperfect
        if (makePixelPerfect) {
            float expectedX = maxWidth;
            float expectedY = maxHeight;
            // Height before resizing, compared below with the fitted height.
            float defaultScaleY = currentTexture.GetComponent<RectTransform>().sizeDelta.y;

            ThapsterTextureHelper.MakePixelPerfectNewUI(currentTexture.gameObject, ref expectedX, ref expectedY);
            //If texturePoint = Bottom -> Make texture align bottom 
            if (texturePoint == ScalingPoint.Bottom)
            {
                Vector3 texturePos = currentTexture.transform.localPosition;
                // This is half the height change. Shrinking from 100 to 60 moves the image down
                // 20, so with a centred pivot the bottom edge stays where it was.
                float currentYDif = Mathf.Abs((defaultScaleY - expectedY) / 2);
                //Set position
                if (defaultScaleY > expectedY)
                {
                    texturePos.y -= currentYDif;
                }
                else
                {
                    texturePos.y += currentYDif;
                }
                currentTexture.transform.localPosition = texturePos;
            }
        }
    }
}
