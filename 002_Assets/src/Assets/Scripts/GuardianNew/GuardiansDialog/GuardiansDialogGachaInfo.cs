/*
 * Fills a gacha info panel with a GuardianGacha's sprite, display name and description.
 */
using UnityEngine;

public class GuardiansDialogGachaInfo : MonoBehaviour
{
    public UISprite icon;
    public UILabel name;
    public UILabel description;
    public void Set(GuardianGacha guardianGacha)
    {
        icon.spriteName = guardianGacha.SpriteName;
        name.text = guardianGacha.DisplayName;
        description.text = guardianGacha.Description;
    }
}
