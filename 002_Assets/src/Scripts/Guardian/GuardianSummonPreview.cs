/*
 * Shows how many eggs the player holds for a theme's skin rarity, plus the egg texture for that
 * rarity.
 */
using UnityEngine;

[System.Obsolete]
public class GuardianSummonPreview : MonoBehaviour {
	public UITexture eggIcon;
	public UILabel description;
	public Texture[] eggTexture;

	private string themeId;
	private string defaultText = "You have XXXXX eggs.\nSummon use 1 egg.";

	public void Setup(string themeId) {
		this.themeId = themeId;
		RefreshUI();
	}

	public void RefreshUI() {
		int skinRarity;
		// A rarity that fails to parse or is below 1 is treated as 1; rarity 3 picks
		// eggTexture[2].
		int.TryParse(ProductsTable.Instance.GetSkinRarity(themeId) + string.Empty, out skinRarity);
		if (skinRarity <= 0) {
			skinRarity = 1;
		}
		var eggsLeft = ConversionAttribute.From(ConversionKey.Egg, skinRarity).CurrentAmount;
		description.text = defaultText.Replace("XXXXX", eggsLeft.ToString());
		eggIcon.mainTexture = eggTexture[skinRarity-1];
	}
}
