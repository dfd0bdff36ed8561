using System;
using System.Diagnostics;

public struct Conversion
{
	/// <summary>
	/// represent values defined in ConversionItem lines.
	///  Conversion index is how conversions are identified in the Conversions table.
	///  To create: 
	///  1. use the ConversionAttribute.From() to create Inputs and outputs and 
	///  2. use the InputValue and OutputValue as well. 
	///  3. Use index if you want to define multiple exchanges for 1 Input-Output combination.
	///  Usage:
	/// 1. Pass into CurrencyExchange.Exchange() to perform exchange.
	/// </summary>
    public int Index;
    /// <summary>
    /// Represents un-exchanged value
    /// </summary>
    public ConversionAttribute Input;
    /// <summary>
    /// Represents exchanged value
    /// </summary>
    public ConversionAttribute Output;

    /// <summary>
    /// Amount of resource needed in exchange for output
    /// </summary>
    public int InputValue;

    /// <summary>
    /// Amount of resrouce receives in exchange for input
    /// </summary>
    public int OutputValue;

    /// <summary>
    /// The quantity of Input currency/item held by player at the moment
    /// </summary>
    public int InputCurrentAmount
    {
        get { return Input.CurrentAmount; }
    }

    /// <summary>
    /// The quantity of Output currency/item already held by player before exchange
    /// </summary>
    public int OutputCurrentAmount
    {
        get { return Output.CurrentAmount; }
    }

    /// <summary>
    /// Returns full input string including additional parameters
    /// </summary>
    public string FullInputString
    {
        get { return Input.AttributeString; }
    }

    /// <summary>
    /// Returns full output string the same as that returned by Input.ToString()
    /// </summary>
    public string FullOutputString
    {
        get { return Output.AttributeString; }
    }

    /// <summary>
    /// A unique key to identify Input-Output-Index referencing a unique exchange definition.
    /// </summary>
    public string TableHashKey
    {
        get { return FullInputString + "_" + FullOutputString + "_" + Index; }
    }

    /// <summary>
    /// Returns a conversion opposite to this, such that the output of this conversion becomes its input,
    ///  </summary>
    public Conversion GenerateUseOutputConversion()
    {
        return new Conversion()
        {
            Input = this.Output
        };
    }


    /// <summary>
    /// Whether or not both conversions are not allowed exist at the same time.
    /// This is true if two or more conversions are producing the same output,
    /// including speed multipliers
    /// </summary>
    public bool IsMutuallyExclusiveWith(ref Conversion other)
    {
        if (other.Output == this.Output)
        {
            return true;
        }
		
        if (other.Output.ToString().StartsWith("SpeedX")
            && Output.ToString().StartsWith("SpeedX"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Whether or not the resulted output is supposed to be used forever.
    /// In other words, whether or not the output resource should not be depleted based on usage.
    /// </summary>
    public bool IsPermanent
    {
        get { return ConversionsTable.Instance.IsPermanent(ref this); }
    }

    /// <summary>
    /// Whether or not this is valid, such that the output amount held is not negative unless the output is permanent.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (OutputCurrentAmount < 0 && !IsPermanent)
            {
                return false;
            }

            return true;
        }
    }
}

public struct ConversionAttribute
{
	/// <summary>
	/// Specifies the resource type of this attribute.
	/// This field must be specified, and the validity of this ConversionAttribute depends on this field. 
	/// </summary>
    public ConversionKey conversionKey;

    /// <summary>
    /// This field specifies the how many triggers (turning on/off eff contact)
    /// are needed to by applied to this particular conversion process.
    /// For example, specify Eff.On-6 as the Input, and this conversion represents
    /// any Eff.On triggers less than 6 are not acceptable. 
    /// This is the first value appearing in the string.
    /// </summary>
    public DerpInt? triggers;

    /// <summary>
    /// Complementary to triggers member, this is an optional value.
    /// For exammple, Gacha-3o5 specifies that Gacha of Level-3 to Gacha-5, where 3 is the triggers,
    /// and 5 is the triggers2.
    /// This is the second value appearing in the string.
    /// </summary>
    public DerpInt? triggers2;
    
    /// <summary>
    /// Represents the in-app puchase product id defined in the Plans/TT Plans game design spreadsheet's IAP tab.
    /// </summary>
    public string productId;

    /// <summary>
    /// Creates a conversion attribute
    /// </summary>
    public static ConversionAttribute From(ConversionKey conversionKey, int? triggers = null, string productId = null, int? triggers2 = null)
    {
        var attribute = new ConversionAttribute()
        {
            conversionKey = conversionKey
        };
        
        
        if (triggers.HasValue)
        {
            attribute.triggers = triggers;
        }
        
        if (triggers2.HasValue)
        {
            attribute.triggers2 = triggers2;
        }

        if (!String.IsNullOrEmpty(productId))
        {
            attribute.productId = productId;
        }

        return attribute;
    }

    /// <summary>
    /// Returns a conversion string identifier
    /// </summary>
    public override string ToString()
    {
        return AttributeString;
    }

    /// <summary>
    /// Parses a conversion string value into a ConversionAttribute
    /// </summary>
    /// <param name="conversionAttributeString">A string value in the C-Triggers format we defined in the Google Spreadsheet. 
    /// For example, Coins, Coins-12, Gacha-5o5, TF_ReadyWearable5
    /// </param>
    /// <param name="result">A ConversionAttribute struct ready to use.</param>
    /// <returns>Success of failure</returns>
    public static bool TryParse(string conversionAttributeString, out ConversionAttribute result)
    {
        result = default(ConversionAttribute);

        if (String.IsNullOrEmpty(conversionAttributeString))
        {
            return false;
        }

        var outputAttributeStringParts = conversionAttributeString.Split('-');
        var outputAttributeIAPParts = conversionAttributeString.Split('_');

        if (outputAttributeStringParts.Length == 2)
        {
            var key = EnumParser.Parse<ConversionKey>(outputAttributeStringParts[0], ConversionKey.None);
            if (key != ConversionKey.None)
            {
                var subparts = outputAttributeStringParts[1].Split('o');
                
                if (subparts.Length == 1)
                {
                    int triggers;
                    if (int.TryParse(outputAttributeStringParts[1], out triggers))
                    {
                        result = (ConversionAttribute.From(key, triggers));
                    }
                }
                else if (subparts.Length == 2
                         && key == ConversionKey.Gacha)
                {
                    var lhsTriggers = 0;
                    var rhsTriggers = 0;
                    if (int.TryParse(subparts[0], out lhsTriggers)
                        && int.TryParse(subparts[1], out rhsTriggers))
                    {
                        result = (ConversionAttribute.From(key, lhsTriggers, null, rhsTriggers));
                    }
                }
            }
        }
        else if (outputAttributeIAPParts.Length == 2)
        {
            var key = EnumParser.Parse<ConversionKey>(outputAttributeIAPParts[0], ConversionKey.None);
            if (key != ConversionKey.None)
            {
                result = (ConversionAttribute.From(key, productId: outputAttributeIAPParts[1]));
            }
        }
        else
        {
            var key = EnumParser.Parse<ConversionKey>(conversionAttributeString, ConversionKey.None);
            if (key != ConversionKey.None)
            {
                result = (ConversionAttribute.From(key));
            }
        }

        if (result.IsValid)
        {
            return true;
        }

        return false;
    }

    public override bool Equals(object obj)
    {
        if (obj is ConversionAttribute)
        {
            var attribute = (ConversionAttribute)obj;

            if (conversionKey != attribute.conversionKey)
            {
                return false;
            }

            if (triggers.HasValue != attribute.triggers.HasValue)
            {
                return false;
            }

            if (triggers2.HasValue != attribute.triggers2.HasValue)
            {
                return false;
            }

            if (triggers.HasValue
                && attribute.triggers.HasValue
                && triggers.Value != attribute.triggers.Value)
            {
                return false;
            }

            if (triggers2.HasValue
                && attribute.triggers2.HasValue
                && triggers2.Value != attribute.triggers2.Value)
            {
                return false;
            }

            if (String.IsNullOrEmpty(productId)
                != String.IsNullOrEmpty(attribute.productId))
            {
                return false;
            }

			if (!String.IsNullOrEmpty(productId)
				&& !String.IsNullOrEmpty(attribute.productId)
                && !productId.Equals(attribute.productId))
            {
                return false;
            }

            return true;
        }

        return false;
    }

    public static bool operator !=(ConversionAttribute a, ConversionAttribute b)
    {
        return !a.Equals(b);
    }

    public static bool operator ==(ConversionAttribute a, ConversionAttribute b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Returns the string representing this conversion attribute, such as Coins-12, Gacha-5o6, or TF_ReadyWearable5
    /// </summary>
    public string AttributeString
    {
        get
        {
            var stringValue = conversionKey.ToString();

            if (triggers.HasValue)
            {
                if (triggers2.HasValue)
                {
                    stringValue += "-" + triggers + "o" + triggers2;
                }
                else
                {
                    stringValue += "-" + triggers;
                }
            }
            if (!String.IsNullOrEmpty(productId))
            {
                stringValue += "_" + productId;
            }

            return stringValue;
        }
    }

    /// <summary>
    /// The quantity of this conversion currency/item currently held by the player
    /// </summary>
    public int CurrentAmount
    {
        get
        {
            return AccountPortal.GetCurrencyAmountOwned(this);
        }
        set
        {
            AccountPortal.SetCurrencyAmountOwned(this, value, true);
        }
    }

    /// <summary>
    /// The quantity of this conversion currency/item currently held by the player, but does not save it
    /// </summary>
    public int CurrentAmountUnsaved
    {
        set
        {
            AccountPortal.SetCurrencyAmountOwned(this, value, false);
        }
    }


    /// <summary>
    /// whether or not this input/output is associated with valid values 
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (conversionKey == ConversionKey.None)
            {
                return false;
            }
            if (CurrencyHelper.IsTriggerableCurrency(conversionKey)
                || conversionKey == ConversionKey.Egg)
            {
                return triggers.HasValue && triggers >= 0;
            }
            else if (conversionKey == ConversionKey.Gacha)
            {
                return triggers.HasValue && triggers.Value >= 0
                       && triggers2.HasValue && triggers2.Value >= 0;
            }
            else if (conversionKey == ConversionKey.TF)
            {
                return !String.IsNullOrEmpty(productId);
            }
            return true;
        }
    }

    /// <summary>
    /// Whether or not this input/output has effector value, including speed multipliers
    /// </summary>
    public bool IsEffector
    {
        get { return CurrencyHelper.IsEffector(conversionKey); }
    }

    /// <summary>
    /// whether or not this output is a speed multiplier of its subject. 
    /// A speed multiplier effectively adds more triggers ( turns), but does not 
    /// add extra effectors themselves.
    /// </summary>
    public bool IsSpeedMultiplier
    {
        get { return CurrencyHelper.IsSpeedMultiplier(conversionKey); }
    }

    /// <summary>
    /// whether or not this conversion/attribute is about triggers, such as Eff.Off, Stress, etc
    /// </summary>
    public bool IsTriggerableCurrency
    {
        get { return CurrencyHelper.IsTriggerableCurrency(conversionKey); }
    }

    /// <summary>
    /// Look up the display name of this conversion item.
    /// For example, Keys, Lockables-12, Gacha-0o5.
    /// </summary>
    public string DisplayName
    {
        get { return CurrencyHelper.GetDisplayName(this, false, false); }
    }

    /// <summary>
    /// Look up the description (explanation) of this conversion item.
    /// For example, Keys, Lockables-12, Gacha-0o5.
    /// </summary>
    public string Description
    {
        get { return CurrencyHelper.GetDescription(this); }
    }

    /// <summary>
    /// Gets the atlas id from this attribute's conversion key.
    /// </summary>
    public ThapsterAtlasId AtlasId
    {
        get
        {
            if (conversionKey == ConversionKey.Egg
                || conversionKey == ConversionKey.Gacha
                || conversionKey == ConversionKey.Stardust)
            {
                return ThapsterAtlasId.Guardian;
            }
            else
            {
                return ThapsterAtlasId.Menu;
            }
        }
    }

    [Conditional("SANDBOX")]
    public void Assert()
    {
    }
}
