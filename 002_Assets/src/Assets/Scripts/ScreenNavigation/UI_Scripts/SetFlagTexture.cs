/*
 * Applies a named sprite and a colour to a UISprite. If the name is not in the sprite's atlas, it
 * falls back to a sprite called "none" drawn as sliced. It can also toggle a dark overlay object,
 * and it has a helper that resizes a sprite to a given size while keeping its pixel-perfect aspect
 * ratio.
 */
using UnityEngine;
using System;

public class SetFlagTexture : MonoBehaviour {

	public string spriteName;
	public UISprite uiSprite;
	public GameObject blackScreen;
	public Color color = new Color(1,1,1,1);
	// Use this for initialization
	void Start () {

        UpdateSprite();
	}

    public void UpdateSprite()
    {
        if (uiSprite != null)
        {
            // A missing name shows "none" rather than an empty sprite.
            if (uiSprite != null && uiSprite.atlas.GetSprite(spriteName) == null)
            {
                uiSprite.spriteName = "none";
                uiSprite.type = UISprite.Type.Sliced;
            }
            else
            {
                uiSprite.spriteName = spriteName;
            }
            uiSprite.color = color;
            if (uiSprite != null)
            {
                // Calling Update forces the new name and colour to apply immediately instead of on
                // the sprite's next update.
                uiSprite.Update();
            }
        }
    }
	
    public void setBlackScreen(bool isActive)
    {
        if (blackScreen != null)
        {
            blackScreen.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// After MakePixelPerfect, the chosen axis keeps the aspect ratio and the other axis equals
    /// size. For a 200×100 sprite, horizontal, size 50: scalex = 2 and scaley = 1, giving (100,
    /// 50). Z becomes 0.
    /// </summary>
    void MakePixelPerfectAtSize(UISprite sprite, float size, bool horizontal)
    {
        float scalex = 0;
        float scaley = 0;
        sprite.MakePixelPerfect();
        if (horizontal)
        {
            scalex = sprite.gameObject.transform.localScale.x / sprite.gameObject.transform.localScale.y;
            scaley = 1;
        }
        else
        {
            scaley = sprite.gameObject.transform.localScale.y / sprite.gameObject.transform.localScale.x;
            scalex = 1;
        }
        sprite.transform.localScale = new Vector3(scalex * size, scaley * size);
    }
}
