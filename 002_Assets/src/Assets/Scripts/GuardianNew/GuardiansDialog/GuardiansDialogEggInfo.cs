/*
 * Fills an egg info panel from a GuardianEgg: its sprite, name and description, and its
 * instrument's minimum guardian rarity shown as stars.
 */
using UnityEngine;

public class GuardiansDialogEggInfo : MonoBehaviour
{
    public UISprite icon;
    public UILabel name;
    public UILabel description;
    public RarityStarWidget rarityStarWidget;
    public void Set(GuardianEgg guardianEgg)
    {
        icon.spriteName = guardianEgg.SpriteName;
        name.text = guardianEgg.Name;
        description.text = guardianEgg.Description;
        rarityStarWidget.Set(guardianEgg.Instrument.MinGuardianRarity);
    }
}
