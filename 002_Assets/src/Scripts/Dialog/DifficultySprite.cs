using UnityEngine;

// The icon of the difficulty being set up.
public class DifficultySprite : MonoBehaviour
{
    public UISprite sprite;

    public void UpdateUI()
    {
        sprite.spriteName = "ic_dif_" + (int)TheGame.Difficulty;
    }
}
