/*
 * Reads conversion rows from a keyed data table, each row keyed as input_output_index, and turns
 * them into Conversion values. Lookups either fetch a single row by its full key or scan every
 * row, filter by key substring or Yes-valued attributes, and parse each match with ParseItem. The
 * per-conversion flag queries rebuild the key from Conversion.TableHashKey and read one attribute,
 * treating only the exact string "Yes" as true. Instance is built and set up in the static
 * constructor, so every caller shares one table.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A managed class for querying clove shop conversion pegging values.
/// </summary>
public class ConversionsTable : TableBase
{
    public static ConversionsTable Instance { get; private set; }


    /// <summary>
    /// Runs once, before the first use of Instance or any other static member, so Instance is never
    /// null when read.
    /// </summary>
    static ConversionsTable()
    {
        Instance = new ConversionsTable();

        // The last argument names the key attribute, matching the input_output_index format that
        // ParseItem splits.
        Instance.Setup(ServerScripts.Core_ConverionQuery, EncodeHelper.Md5Hash("conversions.cache"),
            "Conversions", "input_output_index");
    }


    /// <summary>
    /// Specific lookup by Input, Output, Index
    /// </summary>
    public Conversion? GetConversion(string inputTypeString, string outputTypeString, int index)
    {
        // Builds the same key as Conversion.TableHashKey, so the strings must be full attribute
        // strings such as Coins-12, not bare key names.
        var item = ddbTable.GetItem(inputTypeString + "_" + outputTypeString + "_" + index);

        if (item == null)
        {
            return null;
        }

        return ParseItem(item);
    }

    /// <summary>
    /// Loose lookup of conversions by input and output key
    /// </summary>
    public Conversion[] GetConversions(ConversionKey input, ConversionKey output)
    {
        // Passes bare enum names, so only rows whose attributes carry no trigger count or product
        // id match exactly; a Coins-12 row is not returned here.
        return GetConversions(input.ToString(), output.ToString(), true);
    }

    /// <summary>
    /// Returns the conversions producing the given output, sorted by Conversion.Index 
    /// </summary>
    public Conversion[] GetConversionsOfOutput(ConversionKey output)
    {
        var conversions = new List<Conversion>();

        var lookupString = output.ToString();

        foreach (var item in ddbTable.Items)
        {
            var hashKey = item.GetHashKey();

            // Contains is only a cheap prefilter that can also hit the key's input part; the
            // parsed Output key check below keeps just rows that produce this output.
            if (hashKey.Contains(lookupString))
            {
                var conversion = ParseItem(item);

                if (conversion.HasValue
                && ((Conversion)conversion).Output.conversionKey == output)
                {
                    conversions.Add((Conversion)conversion);
                }
            }
        }

        // Sorted ascending by Index, so when several packages exist for the same pair, index 0
        // comes before index 1.
        conversions.Sort((a, b) => a.Index - b.Index);
        return conversions.ToArray();
    }

    /// <summary>
    /// Allow for more general search based on input and output strings, such as 
    /// Eff.On_Coins, Eff.On-12_Coins, Coins_Coins-12
    /// </summary>
    /// <returns>Array of conversions</returns>
    public Conversion[] GetConversions(string input, string output, bool anyTriggerCount = true)
    {
        var conversions = new List<Conversion>();

        foreach (var item in ddbTable.Items)
        {
            var hashKey = item.GetHashKey();
            if (hashKey.Contains(input) && hashKey.Contains(output))
            {
                var parsedOutcome = ParseItem(item);

                // Rows whose values or key fail to parse are dropped silently rather than failing
                // the whole search.
                if (parsedOutcome != null)
                {
                    var possibleConversion = (Conversion)parsedOutcome;
                    if (anyTriggerCount)
                    {
                        // Both parsed attribute strings must equal the arguments exactly; the
                        // Contains test above only narrows which rows get parsed.
                        if (possibleConversion.Input.ToString() == input
                            && possibleConversion.Output.ToString() == output)
                        {
                            conversions.Add(possibleConversion);
                        }
                    }
                    else
                    {
                        if (possibleConversion.FullInputString == input
                           && possibleConversion.FullOutputString == output)
                        {
                            conversions.Add(possibleConversion);
                        }
                    }
                }
            }
        }

        conversions.Sort((a, b) => a.Index - b.Index);

        return conversions.ToArray();
    }

    /// <summary>
    /// Returns the conversions whose given attributes are all set to Yes.
    /// </summary>
    public Conversion[] GetConversionsWithActiveAttribute(params string[] activeAttributes)
    {
        // Null or no attribute names yields an empty array instead of every row.
        if (activeAttributes == null || activeAttributes.Length == 0)
        {
            return new Conversion[0];
        }

        var conversions = new List<Conversion>();

        foreach (var item in ddbTable.Items)
        {
            bool skip = false;
            foreach (var attribute in activeAttributes)
            {
                // A missing attribute, or any value other than exactly "Yes", excludes the row.
                if (item.GetAttribute(attribute) != "Yes")
                {
                    skip = true;
                    break;
                }
            }

            if (skip)
            {
                continue;
            }

            var parsedOutcome = ParseItem(item);

            if (parsedOutcome != null)
            {
                conversions.Add(parsedOutcome.Value);
            }
        }

        // Unlike the other lookups, results keep the table's iteration order and are not sorted by
        // Index.
        return conversions.ToArray();
    }

    /// <summary>
    /// Returns null instead of throwing whenever the values, the key shape, the index or either
    /// attribute string is unusable.
    /// </summary>
    private Conversion? ParseItem(DdbItem item)
    {
        if (item == null)
        {
            return null;
        }

        var overrideAndroidValues = String.Empty;
        // When the row sets AndroidOverrideValue to Yes, both amounts come from the
        // Android_InputValue and Android_OutputValue attributes instead of the plain ones.
        if (item.GetAttribute("AndroidOverrideValue") == "Yes")
        {
            overrideAndroidValues = "Android_";
        }

        var inputValueString = item.GetAttribute(overrideAndroidValues + "InputValue");
        var outputValueString = item.GetAttribute(overrideAndroidValues + "OutputValue");
        
        if (String.IsNullOrEmpty(inputValueString)
            || String.IsNullOrEmpty(outputValueString))
        {
            return null;
        }

        int inputValue, outputValue;
        if (!Int32.TryParse(inputValueString, out inputValue)
            || !Int32.TryParse(outputValueString, out outputValue))
        {
            return null;
        }

        // Conversions keys are in the format - input_output_index
        var keyComponents = item.GetHashKey().Split('_');
        // For example, Coins-12_Gacha-0o5_2 splits into Coins-12, Gacha-0o5 and 2; any other part
        // count rejects the row.
        if (keyComponents.Length != 3)
        {
            return null;
        }

        int index;
        if (!Int32.TryParse(keyComponents[2], out index))
        {
            return null;
        }

        ConversionAttribute input;
        // ConversionAttribute.TryParse also checks IsValid, so a Gacha attribute lacking its
        // second number is rejected here.
        if (!ConversionAttribute.TryParse(keyComponents[0], out input))
        {
            return null;
        }

        ConversionAttribute output;
        if (!ConversionAttribute.TryParse(keyComponents[1], out output))
        {
            return null;
        }

        return new Conversion()
        {
            Input = input,
            Output = output,
            Index = index,
            InputValue = inputValue,
            OutputValue = outputValue,
        };
    }

    /// <summary>
    /// Looks up by the conversion's own key, so a Conversion built by hand must carry the same
    /// Index and attribute strings as its row.
    /// </summary>
    private DdbItem GetItem(ref Conversion conversion)
    {
        return ddbTable.GetItem(conversion.TableHashKey);
    }

    /// <summary>
    /// Returns null when no row has this key, which makes every Yes-comparison below read as false.
    /// </summary>
    public string GetConversionAttribute(ref Conversion conversion, string attributeName)
    {
        var item = GetItem(ref conversion);
        if (item == null)
        {
            return null;
        }
        return item.GetAttribute(attributeName);
    }

    public string GetLastUpdate(ref Conversion conversion)
    {
        return GetConversionAttribute(ref conversion, "LastUpdate");
    }

    /// <summary>
    /// For IAP currencies, what percentage higher is the price expressed in coins.
    /// </summary>
    public string GetPromoPercentBonusText(ref Conversion conversion)
    {
        return GetConversionAttribute(ref conversion, "PromoPercentBonusText");
    }
    
    public bool IsInGameItem(ref Conversion conversion)
    {
        return GetConversionAttribute(ref conversion, "IsInGameItem") == "Yes";
    }

    public bool IsPermanent(ref Conversion conversion)
    {
        return GetConversionAttribute(ref conversion, "IsPermanent") == "Yes";
    }

    public bool ShowInUpgradeShop(ref Conversion conversion)
    {
        // Needs both flags, so a row marked ShowInUpgradeShop but not IsPermanent is never shown.
        return IsPermanent(ref conversion) && GetConversionAttribute(ref conversion, "ShowInUpgradeShop") == "Yes";
    }

    public bool AutoUseOnGameStart(ref Conversion conversion)
    {
        return GetConversionAttribute(ref conversion, "AutoUseOnGameStart") == "Yes";
    }

    public bool IsHot(ref Conversion conversion)
    {
        return GetConversionAttribute(ref conversion, "IsHot") == "Yes";
    }

    public bool IsBestPrice(ref Conversion conversion)
    {
        return GetConversionAttribute(ref conversion, "IsBestPrice") == "Yes";
    }

    /// <summary>
    /// Query against the DDB table to determine if this conversion item is in the pre-game items for either game mode on start-up.
    /// </summary>
    public bool ShowInPreGameItems(bool isThapsterMode, ref Conversion conversion)
    {
        // Checked first because it also proves the row exists, so the private overload below is
        // never handed a null item from here.
        var isInGameItem = IsInGameItem(ref conversion);
        if (!isInGameItem)
        {
            return false;
        }

        var item = GetItem(ref conversion);
        return ShowInPreGameItems(isThapsterMode, item);
    }

    private bool ShowInPreGameItems(bool isThapsterMode, DdbItem item)
    {

        var showInPreGameItems = item.GetAttribute("ShowInPreGameItems");

        // The row must be flagged as a pre-game item and also allowed for the requested mode; the
        // two mode flags are independent, so one row can appear in both modes.
        if (showInPreGameItems == "Yes") // if the item is actually a pre game item
        {
            var canShowInThapsterMode = item.GetAttribute("AllowThapsterMode_PreGameItems") == "Yes";
            var canShowInStandardMode = item.GetAttribute("AllowStandardMode_PreGameItems") == "Yes";

            if (isThapsterMode && canShowInThapsterMode)
            {
                return true;
            }

            if (!isThapsterMode && canShowInStandardMode)
            {
                return true;
            }
        }

        return false;
    }

    public List<Conversion> GetAllPreGameItemConversions(bool isThapsterMode)
    {
        var preGameItems = new List<Conversion>();
        // This scan does not check IsInGameItem, so it can return rows that the public
        // ShowInPreGameItems would reject.
        foreach (var item in ddbTable.Items) {
            if (ShowInPreGameItems(isThapsterMode, item))
            {
                var conersionOrNull = ParseItem(item);
                if (conersionOrNull.HasValue)
                {
                    preGameItems.Add(conersionOrNull.Value);
                }
            }
        }
        return preGameItems;
    }

    /// <summary>
    /// Query against this table to find a Conversion associated with the buying of the specific in-game item.
    /// <param name="buyConversion">A valid Conersion value will be set if return value is true, otherwise will default to new Conversion().</param>
    /// </summary>
    public bool TryGetInGameItemBuyConversion(string itemFullName, out Conversion buyConversion)
    {
        foreach (var item in ddbTable.Items)
        {
            var hashKey = item.GetHashKey();
            if (hashKey.Contains(itemFullName))
            {
                var conersionOrNull = ParseItem(item);

                // The first row whose key contains the name but fails to parse ends the search
                // with false, and later rows are not tried.
                if (!conersionOrNull.HasValue)
                {
                    buyConversion = new Conversion();
                    return false;
                }

                var conversion = conersionOrNull.Value;
                if (conersionOrNull.HasValue && IsInGameItem(ref conversion))
                {
                    Conversion possibleConversion = conersionOrNull.Value; 
                    // The output must match the full name exactly, so a substring hit elsewhere in
                    // the key, such as in the input, is not returned.
                    if (possibleConversion.FullOutputString == itemFullName)
                    {
                        buyConversion = conversion;
                        return true;
                    }
                }
            }
        }

        // Reached when no row qualifies; buyConversion then holds default values with Index 0 and
        // both amounts 0.
        buyConversion = default(Conversion);
        return false;
    }
}
