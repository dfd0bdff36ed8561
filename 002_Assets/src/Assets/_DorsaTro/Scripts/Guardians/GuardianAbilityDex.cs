using System;
using System.Collections.Generic;

/// <summary>
/// A guardian's abilities by level, from GuardiansTable ("Ability_<level>_<type>").
/// </summary>
public class GuardianAbilityDex
{
    private string guardianId;

    public static GuardianAbilityDex Generate(string guardianId)
    {
        return new GuardianAbilityDex() { guardianId = guardianId };
    }

    /// <summary>
    /// The guardian's abilities at the level, each type (0 where it has none).
    /// </summary>
    public GuardianAbilityDexItem[] GetAbilities(int level)
    {
        var result = new List<GuardianAbilityDexItem>();
        foreach (GuardianAbilityType type in Enum.GetValues(typeof(GuardianAbilityType)))
        {
            result.Add(new GuardianAbilityDexItem() { abilityType = type, abilityValue = GuardiansTable.Instance.GetGuardianAbilityValue(guardianId, level, type) });
        }
        return result.ToArray();
    }
}
