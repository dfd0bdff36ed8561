/*
 * Fits a UI image into a box while keeping its native aspect ratio. Each method first resets the
 * image to its native pixel size, then shrinks one side so the result fits within expectedX by
 * expectedY. It applies that size and returns it through the ref parameters. MakePixelPerfect
 * handles UITexture and UISprite through localScale; MakePixelPerfectNewUI handles RawImage and
 * Image through RectTransform.sizeDelta. Objects without such a component are left alone, and the
 * refs keep their input values.
 */
using UnityEngine;

public class ThapsterTextureHelper {
    public static void MakePixelPerfect(GameObject texture, ref float expectedX, ref float expectedY)
    {
        if (texture.GetComponent<UITexture>() || texture.GetComponent<UISprite>())
        {
            float defaultScaleY = texture.transform.localScale.y;

            if (texture.GetComponent<UITexture>()) {
                UITexture tpReg = texture.GetComponent<UITexture>();
                tpReg.MakePixelPerfect ();
            } else {
                UISprite tpSprite = texture.GetComponent<UISprite>();
                tpSprite.MakePixelPerfect ();
            }

            //Reset region size
            float xOrigin = texture.transform.localScale.x;
            // The scale now holds the native size set by MakePixelPerfect.
            float yOrigin = texture.transform.localScale.y;
            //Reset the region size for matching the x and y value
            if (yOrigin / xOrigin * expectedX < expectedY)
            {
                // If the height at full box width fits, the width is kept: a native 200x100 image
                // in a 100x100 box becomes 100x50. Otherwise the height is kept: a native 100x200
                // image becomes 50x100.
                expectedY = yOrigin / xOrigin * expectedX;
            }
            else
            {
                expectedX = xOrigin / yOrigin * expectedY;
            }
            //Set the area of the texture region
            texture.transform.localScale = new Vector3(expectedX, expectedY, texture.transform.localScale.z);
        }
    }


    public static void MakePixelPerfectNewUI(GameObject texture, ref float expectedX, ref float expectedY)
    {
        if (texture.GetComponent<UnityEngine.UI.RawImage>() || texture.GetComponent<UnityEngine.UI.Image>())
        {
            float defaultScaleY = texture.transform.localScale.y;

            if (texture.GetComponent<UnityEngine.UI.RawImage>())
            {
                UnityEngine.UI.RawImage tpReg = texture.GetComponent<UnityEngine.UI.RawImage>();
                tpReg.SetNativeSize();
            }
            else
            {
                UnityEngine.UI.Image tpSprite = texture.GetComponent<UnityEngine.UI.Image>();
                tpSprite.SetNativeSize();
            }

            //Reset region size
            RectTransform rectTransform = texture.GetComponent<RectTransform>();
            // sizeDelta now holds the native size set by SetNativeSize.
            float xOrigin = rectTransform.sizeDelta.x;
            float yOrigin = rectTransform.sizeDelta.y;
            //Reset the region size for matching the x and y value
            if (yOrigin / xOrigin * expectedX < expectedY)
            {
                // Same fitting rule as MakePixelPerfect, applied to sizeDelta instead of
                // localScale.
                expectedY = yOrigin / xOrigin * expectedX;
            }
            else
            {
                expectedX = xOrigin / yOrigin * expectedY;
            }
            //Set the area of the texture region
            rectTransform.sizeDelta = new Vector2(expectedX, expectedY);
        }
    }
}
