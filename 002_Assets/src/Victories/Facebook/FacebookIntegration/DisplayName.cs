/*
 * Writes the current account level and display name into one label, with inline color tags, at
 * start and whenever UpdateUI is called.
 */
using UnityEngine;

public class DisplayName : MonoBehaviour
{
    public UILabel playerName;
    public bool useFullName;

    private void Start()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        playerName.text = string.Concat("Lv.[43C6DB]", AccountPortal.CurrentAccountLevel, "  [FFFFFF]", ClientSettings.GetCurrentAccountDisplayName(!useFullName));
    }
}
