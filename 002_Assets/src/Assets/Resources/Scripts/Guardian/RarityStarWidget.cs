/*
 * Draws a theme's rarity as a tiled row of stars, tinted by rarity.
 */
using UnityEngine;

public class RarityStarWidget : MonoBehaviour
{
    public UISprite starSprite;

    public void Set(int rarity) {
        // The sprite is made pixel perfect as a Simple sprite, then switched to Tiled so that
        // widening it repeats the star.
        starSprite.type = UISprite.Type.Simple;
        starSprite.MakePixelPerfect();
        starSprite.type = UISprite.Type.Tiled;
        Vector3 newScale = starSprite.gameObject.transform.localScale;
        // Scaling x by rarity widens the sprite: rarity 3 triples the width, and rarity 0 gives
        // zero width.
        newScale.x *= rarity;
        starSprite.gameObject.transform.localScale = newScale;
        starSprite.color = GetColor(rarity);
    }

    private Color GetColor(int rarity) {
        switch (rarity) {
            case 1 :
                // Dividing by 255 maps 0-255 channels into Unity's 0-1 range, so 158 becomes about
                // 0.62.
                return new Color(158, 158, 158, 255) / 255;
            case 2 :
                return new Color(170, 239, 40, 255) / 255;
            case 3: 
                return new Color(43, 122, 255, 255) / 255;
            case 4:
                return new Color(241, 151, 255, 255)/255;
            case 5:
                return new Color(255, 239, 63, 255)/255;
            case 6:
                return new Color(253, 163, 33, 255)/255;
        }

        // Any rarity outside 1 to 6 is drawn black.
        return Color.black;//default
    }
}
