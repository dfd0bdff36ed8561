// A shop tab. "Input_Output" names are split on '_' into the ConversionKeys the tab exchanges.
public enum EasyShopType
{
    None,
    IAP,
    VIP,
    ThapPoint_VIP,
    ThapPoint_ThapCoin,
    ThapPoint_TmTicket,
    Upgrades,
    Items,
    Skins,
    Egg,
    Stardust,
    GuardianGacha
}
