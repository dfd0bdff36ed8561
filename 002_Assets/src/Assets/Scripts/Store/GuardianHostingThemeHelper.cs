// The egg a theme incubates and the exp it has gathered, kept on the theme's Inventories item
// (attributes "IncubatingEgg" = "Egg-<type>" and "HatchExp").
public static class GuardianHostingThemeHelper
{
    public static GuardianEgg? GetIncubatingEgg(string themeProductId)
    {
        var item = InventoryTable.Instance.GetProduct(themeProductId);
        ConversionAttribute egg;
        if (item == null || !ConversionAttribute.TryParse(item.GetAttribute("IncubatingEgg"), out egg) || egg.conversionKey != ConversionKey.Egg)
        {
            return null;
        }
        return GuardianEgg.Get((int)egg.triggers.Value);
    }

    public static int GetGuardianHatchExp(string themeProductId)
    {
        var item = InventoryTable.Instance.GetProduct(themeProductId);
        return item == null ? 0 : item.GetAttributeInt("HatchExp", 0);
    }
}
