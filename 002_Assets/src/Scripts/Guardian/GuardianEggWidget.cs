/*
 * Shows an egg by its sprite name, resized to the sprite's native pixel size.
 */
using UnityEngine;

public class GuardianEggWidget : MonoBehaviour {
	public UISprite sprite;
	public void Set(GuardianEgg egg) {
		sprite.spriteName = egg.SpriteName;
		sprite.MakePixelPerfect();
	}
}
