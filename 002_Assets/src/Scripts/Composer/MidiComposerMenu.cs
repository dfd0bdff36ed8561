/*
 * Sets a fixed header caption on wake and highlights the chosen key count and difficulty in two
 * rows of sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class MidiComposerMenu : MonoBehaviour
{
	public UILabel headerLabel;
	public UISprite[] variants_keys;
	public UISprite[] variants_difficulty;

	void Awake()
	{
		headerLabel.text = "Thapster Garage v.Alpha6";
	}

	public void SetVariant(int keyCount, int difficulty)
	{
		// Key sprites start at three keys: keyCount 4 marks index 1 as "fg" and the rest as "bg";
		// a value outside the row marks none.
		for (int i = 0; i < variants_keys.Length; i++)
			variants_keys[i].spriteName = i == keyCount-3 ? "fg" : "bg";
		for (int i = 0; i < variants_difficulty.Length; i++)
			variants_difficulty[i].spriteName = i == difficulty ? "fg" : "bg";
	}
}
