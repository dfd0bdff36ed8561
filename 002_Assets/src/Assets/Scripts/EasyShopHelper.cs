/*
 * Maps each EasyShopType to the strings and assets that present a shop: short generic keys,
 * localized tab titles, display names and descriptions, icon sprite names and the atlas those
 * icons are in. It also fills an NGUI or uGUI sprite with a currency's icon, and picks the shop
 * assumed to sell a given currency. Every lookup is a switch with a default branch, so an unlisted
 * type yields "Shop", "qa2", Menu, an empty string or None rather than an error.
 */
using UnityEngine;

/// <summary>
/// Helper for the generic methods of EasyShop.
/// </summary>
public static class EasyShopHelper {

    /// <summary>
    /// Returns fixed, non-localized keys; ThapPoint_VIP and VIP get different keys here even though
    /// they share one header, title and icon in the other methods.
    /// </summary>
    public static string GetShopMenuGenericName(EasyShopType shopType) {
        switch (shopType) {
        case EasyShopType.IAP: return "TP";
        case EasyShopType.ThapPoint_ThapCoin: return "TC";
        case EasyShopType.ThapPoint_TmTicket: return "Ticket";
        case EasyShopType.Upgrades: return "Upgrade";
        case EasyShopType.Items: return "Item";
        case EasyShopType.Skins: return "Theme";
        case EasyShopType.ThapPoint_VIP: return "TPVIP";
        case EasyShopType.VIP: return "VIP";
        case EasyShopType.Egg: return "Egg";
        case EasyShopType.Stardust: return "Stardust";
        case EasyShopType.GuardianGacha: return "Guardian";
        default: return "Shop";
        }
    }

    /// <summary>
    /// Extension method, so callers can write shopType.GetShopMenuTabName(). Egg, Stardust and
    /// GuardianGacha fall back to English text when their locale entry is null, while the other
    /// types return their entry as it is, and both VIP types share one header.
    /// </summary>
    public static string GetShopMenuTabName(this EasyShopType shopType) {
        switch (shopType) {
        case EasyShopType.IAP: return Locale.Strings.shopHeader_tp;
        case EasyShopType.ThapPoint_ThapCoin: return Locale.Strings.shopHeader_tc;
        case EasyShopType.ThapPoint_TmTicket: return Locale.Strings.shopHeader_ticket;
        case EasyShopType.Upgrades:  return Locale.Strings.shopHeader_upgrade;
        case EasyShopType.Items: return Locale.Strings.shopHeader_item;
        case EasyShopType.Skins: return Locale.Strings.shopHeader_skin;
        case EasyShopType.ThapPoint_VIP: return Locale.Strings.shopHeader_vip;
        case EasyShopType.VIP: return Locale.Strings.shopHeader_vip;
        case EasyShopType.Egg: return Locale.Strings.shopHeader_egg ?? "Egg";
        case EasyShopType.Stardust: return Locale.Strings.shopHeader_stardust ?? "Melodust";
        case EasyShopType.GuardianGacha: return Locale.Strings.shopHeader_guardianGacha ?? "Guardian";
        default: return "Shop";
        }
    }

    /// <summary>
    /// Same pattern as the tab name, with the longer shop titles; only Egg, Stardust and
    /// GuardianGacha have a fallback for a null locale entry.
    /// </summary>
    public static string GetShopDisplayName(EasyShopType shopType) {
        switch (shopType) {
        case EasyShopType.IAP: return Locale.Strings.shop_tpShop;
        case EasyShopType.ThapPoint_ThapCoin: return Locale.Strings.shop_tcShop;
        case EasyShopType.ThapPoint_TmTicket: return Locale.Strings.shop_ticketShop;
        case EasyShopType.Upgrades: return Locale.Strings.shop_upgradeShop;
        case EasyShopType.Items: return Locale.Strings.shop_itemShop;
        case EasyShopType.Skins: return Locale.Strings.shop_skinShop;
        case EasyShopType.Egg: return Locale.Strings.shop_egg ?? "Egg Shop";
        case EasyShopType.Stardust: return Locale.Strings.shop_stardust ?? "Melodust Shop";
        case EasyShopType.GuardianGacha: return Locale.Strings.shop_guardianGacha ?? "Guardian Shop";
        case EasyShopType.ThapPoint_VIP: return Locale.Strings.shop_vip;
        case EasyShopType.VIP: return Locale.Strings.shop_vip;
        default: return "Shop";
        }
    }

    /// <summary>
    /// Keep in step with GetShopIconAtlasId, which returns Guardian for Egg, Stardust and
    /// GuardianGacha and Menu for every other type. Skins has no case here and gets the default
    /// name, as does None.
    /// </summary>
    public static string GetShopIconSpriteName(EasyShopType shopType) {
        switch (shopType) {
        case EasyShopType.IAP: return "ic_TP";
        case EasyShopType.ThapPoint_ThapCoin: return "ic_TC";
        case EasyShopType.ThapPoint_TmTicket: return "ic_TICKET";
        case EasyShopType.Upgrades: return "upgrade_icon";
        case EasyShopType.Items: return "medicine";
        case EasyShopType.Egg: return "icon_EggShop";
        case EasyShopType.Stardust: return "icon_stardust";
        case EasyShopType.GuardianGacha: return "guardian_stone_shop";
        case EasyShopType.ThapPoint_VIP: return "VIP_icon";
        case EasyShopType.VIP: return "VIP_icon";
        default: return "qa2";
        }
    }

    public static ThapsterAtlasId GetShopIconAtlasId(EasyShopType shopType) {
        if (shopType == EasyShopType.Egg || shopType == EasyShopType.GuardianGacha || shopType == EasyShopType.Stardust) {
            return ThapsterAtlasId.Guardian;
        }

        return ThapsterAtlasId.Menu;
    }

    /// <summary>
    /// Both VIP types, Upgrades and any unlisted type get string.Empty rather than null.
    /// </summary>
    public static string GetShopDisplayDescription(EasyShopType shopType) {
        switch (shopType) {
        case EasyShopType.IAP: return Locale.Strings.EasyShopDialog_Description_TPShop;
        case EasyShopType.ThapPoint_ThapCoin: return Locale.Strings.EasyShopDialog_Description_TCShop;
        case EasyShopType.ThapPoint_TmTicket: return Locale.Strings.EasyShopDialog_Description_TicketShop;
        case EasyShopType.Items: return Locale.Strings.EasyShopDialog_Description_ItemShop;
        case EasyShopType.Skins: return Locale.Strings.EasyShopDialog_Description_SkinShop;
        case EasyShopType.Egg: return Locale.Strings.EasyShopDialog_Description_EggShop;
        case EasyShopType.Stardust: return Locale.Strings.EasyShopDialog_Description_StardustShop;
        case EasyShopType.GuardianGacha: return Locale.Strings.EasyShopDialog_Description_GuardianGachaShop;
        case EasyShopType.ThapPoint_VIP: return string.Empty;
        case EasyShopType.VIP: return string.Empty;
        default: return string.Empty;
        }
    }

    /// <summary>
    /// Resolves the currency's sprite name through CurrencyHelper, passing the package index and
    /// both trigger values along. The NGUI sprite is only changed when a non-empty name comes back;
    /// otherwise it keeps whatever it showed before.
    /// </summary>
    public static void SetupCurrencySprite(UISprite sprite, ConversionKey currency, int? packageIndex = null, int? triggers = null, int? triggers2 = null, bool makePixelPerfect = true) {
        string spriteName = CurrencyHelper.GetSpriteName(currency, packageIndex, false, triggers, triggers2);
        if (!string.IsNullOrEmpty(spriteName)) {
            sprite.spriteName = spriteName;

            // MakePixelPerfect resizes the widget to the sprite's native pixel size; pass false to
            // keep the current size.
            if (makePixelPerfect) {
                sprite.MakePixelPerfect();
            }
        }
    }

    /// <summary>
    /// uGUI counterpart of SetupCurrencySprite: the same name lookup, but the Sprite object is
    /// fetched from GlobalManager and SetNativeSize takes the place of MakePixelPerfect.
    /// </summary>
    public static void SetupCurrencySpriteNewUI(UnityEngine.UI.Image image, ConversionKey currency, int? packageIndex = null, int? triggers = null, int? triggers2 = null, bool makePixelPerfect = true)
    {
        string spriteName = CurrencyHelper.GetSpriteName(currency, packageIndex, false, triggers, triggers2);
        if (!string.IsNullOrEmpty(spriteName))
        {
            image.sprite = GlobalManager.instance.GetSprite(spriteName);

            if (makePixelPerfect)
            {
                image.SetNativeSize();
            }
        }
    }

    /// <summary>
    /// Maps a currency to the shop that sells it, e.g. ThapPoint to the IAP shop and Gacha to
    /// GuardianGacha; CurrencyWidget.Set uses this to choose the shop its button opens. Currencies
    /// without a shop give None.
    /// </summary>
    public static EasyShopType GetAssumedShopType(ConversionKey currency) {
        switch (currency) {
        case ConversionKey.ThapPoint: return EasyShopType.IAP;
        case ConversionKey.ThapCoin: return EasyShopType.ThapPoint_ThapCoin;
        case ConversionKey.TmTicket: return EasyShopType.ThapPoint_TmTicket;
        case ConversionKey.VIP: return EasyShopType.VIP;
        case ConversionKey.Egg: return EasyShopType.Egg;
        case ConversionKey.Stardust: return EasyShopType.Stardust;
        case ConversionKey.Gacha: return EasyShopType.GuardianGacha;
        default: return EasyShopType.None;
        }
    }
}
