/*
 * Maps currency and item kinds, given as a ConversionKey or a ConversionAttribute, to sprite
 * names, atlas ids, display names and localized descriptions, and sorts keys into groups such as
 * triggerable items, effectors, speed multipliers and boosters. Three keys, AntiMiss, AutoPerfect
 * and AutoMarvelous, carry a trigger count, and the name and description lookups return an empty
 * string when that count is missing. Speed factors are read from the enum member names rather than
 * from a table. The remaining helpers wrap ConversionAttribute parsing, so a caller holding only
 * an attribute string can check it, split it into key and count, or read and write the current
 * amount.
 */
using UnityEngine;
using System.Collections.Generic;

public static class CurrencyHelper
{
    /// <summary>
    /// Extension form that forwards the attribute's key and trigger count to the key overload, so
    /// an AntiMiss attribute with 3 triggers yields "conversion_AntiMiss-3" unless alternative is
    /// set.
    /// </summary>
    public static string GetSpriteName(this ConversionAttribute conversionAttribute, 
        int? packageIndex = null,
        bool alternative = false)
    {
        return GetSpriteName(
            conversionAttribute.conversionKey,
            packageIndex, alternative,
            (int?)conversionAttribute.triggers);
    }

    /// <summary>
    /// With packageIndex set, ThapPoint, ThapCoin and VIP switch from their generic conversion
    /// sprite to a numbered package texture. With alternative set, AutoPerfect and AntiMiss switch
    /// to their trigger icon.
    /// </summary>
    public static string GetSpriteName(this ConversionKey conversionKey, 
        int? packageIndex = null, 
        bool alternative = false, 
        int? triggers = null, 
        int? triggers2 = null)
    {
        switch (conversionKey)
        {
            case ConversionKey.ThapPoint:
                {
                    if (packageIndex.HasValue)
                    {
                        int index = packageIndex.Value;
                        // Package indices 0, 1 and 2 map to gem1, gem2 and gem3, and every index
                        // of 3 or more shares gem6.
                        return (index <= 2) ? "texture_itemCurrency_gem" + (index + 1)
                            : "texture_itemCurrency_gem6";
                    }
                    else
                        return "conversion_ThapPoint";
                }
            case ConversionKey.ThapCoin:
                {
                    // The zero-based index becomes a one-based suffix: index 0 gives coin1 and
                    // index 4 gives coin5, with no upper cap as the gems have.
                    if (packageIndex.HasValue)
                        return "texture_itemCurrency_coin" + (packageIndex.Value + 1);
                    else
                        return "conversion_ThapCoin";
                }
            case ConversionKey.AutoPerfect: return alternative 
                    ? "trigger_autoperfect"
                    : "conversion_AutoPerfect-" + triggers;
            case ConversionKey.AntiMiss: return alternative
                    ? "trigger_antimiss"
                    : "conversion_AntiMiss-" + triggers;
            case ConversionKey.SpeedX4o5: return "conversion_SpeedX4o5";
            case ConversionKey.SpeedX5: return "conversion_SpeedX5";
            case ConversionKey.SpeedX0o5: return "conversion_SpeedX0o5";
            case ConversionKey.Mirror: return "conversion_Mirror";
            case ConversionKey.Hidden: return "conversion_Hidden";
            case ConversionKey.Sudden: return "conversion_Sudden";
            case ConversionKey.VIP:
                {
                    if (packageIndex.HasValue)
                        return "texture_itemCurrency_vip" + (packageIndex.Value + 1);
                    else
                        return "conversion_VIP";
                }
            default:
                return "qa2"; //this resource does not exists, but it can be considered as an error.
        }
    }

    /// <summary>
    /// Wraps the key with ConversionAttribute.From and defers to the attribute overload, so both
    /// overloads share one mapping.
    /// </summary>
    public static string GetDisplayName(ConversionKey conversionKey, bool shortVersion = false, bool plural = false)
    {
        return GetDisplayName(ConversionAttribute.From(conversionKey), shortVersion, plural);
    }

    //shortVersion is used for speedx
    public static string GetDisplayName(this ConversionAttribute conversionAttribute, 
        bool shortVersion = false, bool plural = false)
    {
        var conversionKey = conversionAttribute.conversionKey;
        var triggers = conversionAttribute.triggers;
        // Trigger-based items need a count for their label. Returning empty here keeps the
        // triggers.Value reads below from throwing on a null count.
        if(conversionKey == ConversionKey.AntiMiss
            || conversionKey == ConversionKey.AutoPerfect
            || conversionKey == ConversionKey.AutoMarvelous)
        {
            if(!triggers.HasValue)
            {
                return string.Empty;
            }
        }
            

        switch (conversionKey)
        {
            case ConversionKey.ThapPoint: return Locale.Strings.TPs;
            case ConversionKey.ThapCoin: return Locale.Strings.TCs;
            case ConversionKey.TmTicket: return plural ? "Tickets" : "Ticket";
            case ConversionKey.Chip: return "Chip";
            case ConversionKey.MaxHP: return "HP Boost";
            case ConversionKey.Revive: return "Revive";
            case ConversionKey.Potion: return "Potion";
            case ConversionKey.AutoPerfect: return "Auto-Perfect " + triggers.Value;
            case ConversionKey.AutoMarvelous: return "Auto-Thapster " + triggers.Value;
            case ConversionKey.AntiMiss: return "Anti-Miss " + triggers.Value;
            case ConversionKey.SpeedX4o5: return shortVersion ? "x4.5" : "Speed x4.5";
            case ConversionKey.SpeedX5: return shortVersion ? "x5" : "Speed x5";
            case ConversionKey.SpeedX0o5: return shortVersion ? "x0.5" : "Speed x0.5";
            case ConversionKey.Mirror: return shortVersion ? "Mirror" : "Mirror";
            case ConversionKey.Hidden: return "Hidden";
            case ConversionKey.Sudden: return "Sudden";
            case ConversionKey.VIP: return "VIP";
            // For Egg the trigger value is cast to int and passed to GuardianEgg.Get, so an Egg
            // attribute needs triggers set. It is not covered by the guard above.
            case ConversionKey.Egg:
                return GuardianEgg.Get((int)conversionAttribute.triggers.Value).Name;
            case ConversionKey.Stardust: return plural ? "Melodusts" : "Melodust";
            // TF and Gacha names come from their own tables, looked up by productId and by the
            // whole attribute respectively.
            case ConversionKey.TF: return ThemeFragment.Get(conversionAttribute.productId).DisplayName;
            case ConversionKey.Gacha: return GuardianGacha.Get(conversionAttribute).DisplayName;
            default:
                return string.Empty; //this resource does not exists, but it can be considered as an error.
        }
    }

    /// <summary>
    /// Templates for triggered items and speeds carry an XXXXX placeholder that is replaced by the
    /// count or the speed text; for example, AntiMiss with 10 triggers puts "10" into
    /// Item_AntiMiss. Keys with no case here, such as ThapPoint, ThapCoin, VIP and Egg, get an
    /// empty string.
    /// </summary>
    public static string GetDescription(this ConversionAttribute conversionAttribute)
    {
        var conversionKey = conversionAttribute.conversionKey;
        var triggers = conversionAttribute.triggers;
        // Same guard as in GetDisplayName, protecting the triggers.Value calls below.
        if (conversionKey == ConversionKey.AntiMiss
            || conversionKey == ConversionKey.AutoPerfect
            || conversionKey == ConversionKey.AutoMarvelous)
        {
            if (!triggers.HasValue)
            {
                return string.Empty;
            }
        }

        switch (conversionKey)
        {
            case ConversionKey.MaxHP: return Locale.Strings.Item_HpBoost;
            case ConversionKey.Revive: return Locale.Strings.Item_Revive;
            case ConversionKey.Potion: return Locale.Strings.Item_Potion;
            case ConversionKey.AutoPerfect: return Locale.Strings.Item_AutoPerfect.Replace("XXXXX", triggers.Value.ToString());
            case ConversionKey.AutoMarvelous: return Locale.Strings.Item_AutoThapster.Replace("XXXXX", triggers.Value.ToString());
            case ConversionKey.AntiMiss: return Locale.Strings.Item_AntiMiss.Replace("XXXXX", triggers.Value.ToString());
            case ConversionKey.SpeedX4o5: return Locale.Strings.Item_SpeedX.Replace("XXXXX", "4.5");
            case ConversionKey.SpeedX5: return Locale.Strings.Item_SpeedX.Replace("XXXXX", "5");
            case ConversionKey.SpeedX0o5: return Locale.Strings.Item_SpeedX.Replace("XXXXX", "0.5");
            case ConversionKey.Mirror: return Locale.Strings.Item_Mirror;
            case ConversionKey.Chip: return Locale.Strings.Item_Chip;
            case ConversionKey.TmTicket: return Locale.Strings.Item_Ticket;
            case ConversionKey.Sudden: return Locale.Strings.Item_Sudden;
            case ConversionKey.Hidden: return Locale.Strings.Item_Hidden;
            default:
                return string.Empty; //this resource does not exists, but it can be considered as an error.
        }
    }

    /// <summary>
    /// These are the three keys whose attribute carries a trigger count, the same trio guarded in
    /// GetDisplayName and GetDescription.
    /// </summary>
    public static bool IsTriggerableCurrency(ConversionKey conversionKey)
    {
        return conversionKey == ConversionKey.AntiMiss
            || conversionKey == ConversionKey.AutoMarvelous
            || conversionKey == ConversionKey.AutoPerfect;
    }

    /// <summary>
    /// Effectors are the play modifiers Mirror, Sudden and Hidden, plus every speed multiplier.
    /// </summary>
    public static bool IsEffector(this ConversionKey conversionKey)
    {
        if(conversionKey == ConversionKey.Mirror
            || conversionKey == ConversionKey.Sudden
            || conversionKey == ConversionKey.Hidden)
        {
            return true;
        }
        if(IsSpeedMultiplier(conversionKey))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decided by the enum member's name, so a key counts as a speed multiplier only while its name
    /// starts with "SpeedX". Renaming a member changes both this test and ParseSpeedMultiplier.
    /// </summary>
    public static bool IsSpeedMultiplier(ConversionKey conversionKey)
    {
        return conversionKey.ToString().StartsWith("SpeedX");
    }

    public static bool IsThapsterModeOnly(this ConversionKey conversionKey)
    {
        return conversionKey == ConversionKey.TmTicket
            || conversionKey == ConversionKey.AutoMarvelous
            || conversionKey == ConversionKey.MaxHP
            || conversionKey == ConversionKey.Revive
            || conversionKey == ConversionKey.Potion;
    }

    public static bool IsBoosterItem(ConversionKey conversionKey)
    {
        return conversionKey == ConversionKey.AntiMiss
            || conversionKey == ConversionKey.AutoPerfect
            || conversionKey == ConversionKey.AutoMarvelous
            || conversionKey == ConversionKey.MaxHP
            || conversionKey == ConversionKey.Revive
            || conversionKey == ConversionKey.Potion;
    }

    /// <summary>
    /// Egg, Gacha and Stardust sprites live in the Guardian atlas, and every other key uses Menu.
    /// </summary>
    public static ThapsterAtlasId GetAtlasId(ConversionKey conversionKey)
    {
        if(conversionKey == ConversionKey.Egg
            || conversionKey == ConversionKey.Gacha
            || conversionKey == ConversionKey.Stardust)
        {
            return ThapsterAtlasId.Guardian;
        }
        return ThapsterAtlasId.Menu;
    }

    /// <summary>
    /// The part of the name after "SpeedX" is split on 'o': the first piece is the whole part and
    /// the second becomes a decimal fraction. For SpeedX4o5, "4o5" splits into "4" and "5", giving
    /// a = 4, b = 0.5 and speed = 4.5; SpeedX5 gives 5 and SpeedX0o5 gives 0.5. On any failure
    /// speed is 1 and the result is false.
    /// </summary>
    public static bool ParseSpeedMultiplier(ConversionKey conversionKey, out float speed)
    {
        if (!IsSpeedMultiplier(conversionKey))
        {
            speed = 1;
            return false;
        }

        // Six is the length of "SpeedX", which IsSpeedMultiplier has already confirmed as the
        // prefix.
        string stringForm = conversionKey.ToString().Substring(6); //Remove 'SpeedX'
        var components = stringForm.Split('o'); //we should have only 2 comps left to parse here: a and b: axb

        if (components.Length > 2 || components.Length == 0)
        {
            speed = 1;
            return false;
        }

        float a;
        if(!float.TryParse(components[0], out a))
        {
            speed = 1;
            return false;
        }
        
        if(components.Length == 2)
        {
            float b;
            // Prefixing "0." and using the invariant culture makes the fraction parse with a dot
            // separator whatever the device culture is.
            if (!float.TryParse("0." + components[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out b))
            {
                speed = 1;
                return false;
            }
            a += b; //1o5 => 1.5
        }

        speed = a;
        return true;
    }

    /// <summary>
    /// Encodes the key and count into the attribute's string form through ConversionAttribute.From.
    /// </summary>
    public static string GetTypeString(ConversionKey conversionKey, int? triggerCount)
    {
        return ConversionAttribute.From(conversionKey, triggerCount).AttributeString;
    }

    /// <summary>
    /// Inverse of GetTypeString: an unparseable string yields ConversionKey.None and a null count
    /// instead of throwing.
    /// </summary>
    public static void ParseTypeString(
        string conversionAttributeString,
        out ConversionKey conversionKey,
        out int? triggerCount)
    {
        ConversionAttribute attribute;

        if (ConversionAttribute.TryParse(conversionAttributeString, out attribute))
        {
            conversionKey = attribute.conversionKey;
            var triggers = attribute.triggers;
            triggerCount = triggers.HasValue ? (int?)triggers.GetValueOrDefault() : (int?)null;
        }
        else
        {
            conversionKey = ConversionKey.None;
            triggerCount = null;
        }
    }

    public static bool IsTypeStringValid(string conversionAttributeString)
    {
        ConversionAttribute attribute;
        return ConversionAttribute.TryParse(conversionAttributeString, out attribute);
    }

    /// <summary>
    /// Returns 0 when the string does not parse, so a bad string looks the same as an empty
    /// balance.
    /// </summary>
    public static int GetCurrentAmount(string conversionAttributeString)
    {
        ConversionAttribute attribute;
        if (ConversionAttribute.TryParse(conversionAttributeString, out attribute))
            return attribute.CurrentAmount;
        return 0;
    }

    /// <summary>
    /// Returns false when the string does not parse, and nothing is assigned in that case.
    /// DailyLogInNewResponse uses this overload to store the server's balance.
    /// </summary>
    public static bool SetCurrentAmount(string conversionAttributeString, int value)
    {
        ConversionAttribute attribute;
        if (ConversionAttribute.TryParse(conversionAttributeString, out attribute))
        {
            attribute.CurrentAmount = value;
            return true;
        }
        return false;
    }

    public static int GetCurrentAmount(ConversionKey conversionKey, int? triggerCount = null, int? triggerCount2 = null)
    {
        return ConversionAttribute.From(conversionKey, triggerCount, null, triggerCount2).CurrentAmount;
    }

    /// <summary>
    /// Unlike the string overload there is no parse step that can fail, so nothing is returned.
    /// </summary>
    public static void SetCurrentAmount(ConversionKey conversionKey, int? triggerCount, int value)
    {
        var atr = ConversionAttribute.From(conversionKey, triggerCount);
        atr.CurrentAmount = value;
    }

    /// <summary>
    /// Because of Conditional("SANDBOX"), calls to this method and their argument evaluation are
    /// dropped from builds without that symbol. Debug.Assert is itself compiled only when DEBUG is
    /// defined.
    /// </summary>
    [System.Diagnostics.Conditional("SANDBOX")]
    static void AssertTrigger(ConversionKey conversionKey, int? triggerCount)
    {
        if(IsTriggerableCurrency(conversionKey))
        {
            System.Diagnostics.Debug.Assert(triggerCount != null);
        }
    }
}
