/// <summary>
/// One ability of a guardian at a level, and its strength.
/// </summary>
public struct GuardianAbilityDexItem
{
    public GuardianAbilityType abilityType;
    public float abilityValue;
}
