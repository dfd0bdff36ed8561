/*
 * Value-type handle on a theme product id. Every property looks its data up again in the products,
 * inventory and guardian tables on each read, so results track the latest table state. Prices
 * combine the skin's purchase currency and amount with the fragment discount from ThemeFragment,
 * which in turn points back to Theme through the same id.
 */
using System;
using UnityEngine;

//Struct represent each Product,this should be only one record of given theme in database.
public struct Theme
{

	public const int MAX_GUARDIAN_INSTANCES_PER_THEME = 8;

    #region Static
    public static Theme Get(string themeProductId)
    {
        // Get does no checking, so any id, even null, yields a Theme; use IsValid to test it.
        return new Theme() { Id = themeProductId };
    }
	public static bool IsValidTheme(string themeProductId)
	{
		return Theme.Get(themeProductId).IsValid;
	}

    #endregion

    #region Property
    public string Id
    {
        get;
        private set;
    }

    public ThemeFragment Fragment
    {
        get { return ThemeFragment.Get(this.Id); }
    }
    public bool IsFragmentExchangable 
    {
        // A theme is exchangeable only while it is not in the inventory and has a positive
        // fragment requirement.
        get { return !InventoryTable.Instance.HasProduct(this.Id) && this.Fragment.AmountRequiredToExchange > 0; }
    }

    /// <summary>
    /// Get Localized name of Theme
    /// </summary>
    public string Name
    {
        get { return ProductsTable.Instance.GetDisplayName(this.Id); }
    }
    public DateTime? ReleaseDateTimeUTC
    {
        get { return ProductsTable.Instance.GetReleaseDateTimeUTC(this.Id); }
    }
    public bool IsVIPOnly
    {
        get { return ProductsTable.Instance.IsFreeSkinForVIPOnly(this.Id); }
    }
	public bool IsUsable
	{
		get { return ProductsTable.Instance.IsSkinValidToUse(this.Id); }
	}
    public int Rarity
    {
        get { return ProductsTable.Instance.GetSkinRarity(this.Id); }
    }

    public bool IsIncubating
    {
        get { return this.IncubatingEgg != null; }
    }

    public GuardianEgg? IncubatingEgg
    {
        get { return GuardianHostingThemeHelper.GetIncubatingEgg(this.Id); }
    }

    public int IncubationExp
    {
        get { return GuardianHostingThemeHelper.GetGuardianHatchExp(this.Id); }
    }

    public Guardian[] ExclusiveGuardians
    {
        get { return GuardiansTable.Instance.GetExclusiveGuardiansOfTheme(this); }
    }

    public GuardianInstance[] GuardianInstances
    {
        get { return AccountGuardiansTable.Instance.GetAllGuardianInstancesUnderHostingThemeId(this.Id); }
    }

    public bool IsGuardianInstanceSlotsFull
    {
        // Slots are full once 8 or more instances are hosted under this theme.
        get { return this.GuardianInstances.Length >= (int)Theme.MAX_GUARDIAN_INSTANCES_PER_THEME; }
    }

    //For discount of fragments
    public ConversionAttributeValue DiscountedPrice
    {
        get
        {
            // For example, a full price of 301 with 2 of 4 fragments gives a 151 discount, so the
            // price is 150; holding all fragments brings the price to 0.
            if (this.IsFragmentExchangable)
            {
                var fullPrice = this.FullPrice;
                var discount = this.Fragment.ThemeDiscount;

                return new ConversionAttributeValue()
                {
                    ConversionAttribute = fullPrice.ConversionAttribute,
                    Value = fullPrice.Value - discount.Value
                };
            }

            return this.FullPrice;
        }
    }
    
    public ConversionAttributeValue FullPrice
    {
        get
        {
            int amount;
            // The currency key is returned, and its amount comes back through the out parameter of
            // the same call.
            var key = ProductsTable.Instance.GetSkinPurchaseCurrency(this.Id, out amount);
            return new ConversionAttributeValue()
            {
                ConversionAttribute = ConversionAttribute.From(key),
                Value = amount
            };
        }
    }


    public bool IsValid
    {
        get
        {
            // A null or empty id fails before the products table is asked.
            return !string.IsNullOrEmpty(this.Id) && ProductsTable.Instance.IsSkinProduct(this.Id);
        }

    }
    #endregion

    #region Misc


    public override string ToString()
    {
        return "Theme " + this.Name;
    }
    #endregion
}
