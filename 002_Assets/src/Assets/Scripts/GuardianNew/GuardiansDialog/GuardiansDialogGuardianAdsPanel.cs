/*
 * Shows up to two guardians offered with a theme. The theme's exclusive guardians come first, then
 * non-exclusive guardians of the theme's rarity, without duplicates. Each ad item either hides
 * itself when no guardian fills its position or shows the guardian's name, rarity stars, exclusive
 * badge and renderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuardiansDialogGuardianAdItem : MonoBehaviour
{
    public GameObject exclusiveBadge;
    public UILabel exclusiveLabel;
    public UILabel guardianName;
    public RarityStarWidget rarityStarWidget;
    public GuardianRenderer guardianRenderer;

    void Awake()
    {
        // The badge text is set once here; SetGuardian only shows or hides the badge.
        exclusiveLabel.text = Locale.Strings.GuardianDialog_exclusive;
    }

    public void SetEmpty()
    {
        guardianRenderer.gameObject.SetActive(false);
        gameObject.SetActive(false);
        exclusiveBadge.SetActive(false);
        guardianName.text = string.Empty;
    }

    public void SetGuardian(Guardian guardian)
    {
        gameObject.SetActive(true);
        rarityStarWidget.Set(guardian.Rarity);
        exclusiveBadge.SetActive(guardian.IsExclusive);
        guardianName.text = guardian.Name;
        guardianRenderer.gameObject.SetActive(true);
        guardianRenderer.SetGuardianId(guardian.Id);
    }
}

public class GuardiansDialogGuardianAdsPanel : MonoBehaviour
{
    public GuardiansDialogGuardianAdItem item1;
    public GuardiansDialogGuardianAdItem item2;

    public void SetTheme(Theme theme)
    {
        var exclusiveGuardians = theme.ExclusiveGuardians;
        var normalGuardians = GuardiansTable.Instance.GetGuardiansWithRarity(theme.Rarity);
        var allGuardians = new List<Guardian>();
        allGuardians.AddRange(exclusiveGuardians);
        foreach (var normalGuardian in normalGuardians)
        {
            // Exclusive guardians enter the list only through theme.ExclusiveGuardians, never
            // through the rarity list.
            if (normalGuardian.IsExclusive)
            {
                continue;
            }
            if (allGuardians.Contains(normalGuardian))
            {
                continue;
            }
            allGuardians.Add(normalGuardian);
        }

        // Example: one exclusive and three normal guardians put the exclusive in item1 and the
        // first normal guardian in item2. An empty list hides both items.
        if (allGuardians.Count > 0)
        {
            item1.SetGuardian(allGuardians[0]);
        }
        else
        {
            item1.SetEmpty();
        }

        if (allGuardians.Count > 1)
        {
            item2.SetGuardian(allGuardians[1]);
        }
        else
        {
            item2.SetEmpty();
        }
    }
}
