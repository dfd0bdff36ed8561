/*
 * Value type around one conversion attribute, keyed by TF and a theme's product id, that counts
 * the fragments owned for that theme. Every other figure is read live from the products table.
 * These figures are how many fragments an exchange needs, how many more are missing, and a
 * discount on the theme's full price in proportion to the fragments held.
 */
using UnityEngine;

public struct ThemeFragment
{

    public ConversionAttribute ConversionAtrribute
    {
        get;
        private set;
    }

    public static ThemeFragment Get(string themeProductId)
    {
        return new ThemeFragment()
        {
            ConversionAtrribute = ConversionAttribute.From(ConversionKey.TF, productId: themeProductId)
        };
    }

    public static void DeleteAllLocalCache()
    {
        // Deletes each listed skin's cached fragment entry without saving, then saves once at the
        // end.
        foreach(var r in ProductsTable.Instance.GetSkinProducts(false, true, false, true))
        {
            PlayerPrefSettings.DeleteKey(ThemeFragment.Get(r.GetHashKey()).ConversionAtrribute.AttributeString, false);
        }
        PlayerPrefSettings.Save();
    } 

    public Theme Theme
    {
        get { return Theme.Get(this.ConversionAtrribute.productId); }
    }

    public string DisplayName
    {
        get { return Locale.Strings.GuardianDialog_bandPieces.Replace("XXXXX", this.Theme.Name); }
    }

    public int AmountOwn
    {
        get { return this.ConversionAtrribute.CurrentAmount; }
    }
    public int AmountOwnCapped
    {
        // Owning 7 with 5 required gives a capped amount of 5 and a needed-more amount of 0.
        get { return Mathf.Min(this.ConversionAtrribute.CurrentAmount, this.AmountRequiredToExchange); }
    }
    public int AmountNeededMoreToExchange
    {
        get { return Mathf.Max(0, this.AmountRequiredToExchange - this.ConversionAtrribute.CurrentAmount); }
    }
    public int AmountRequiredToExchange
    {
        get { return ProductsTable.Instance.GetSkinFragmentsRequirement(this.ConversionAtrribute.productId); }
    }
    public bool HasEnoughFragmentsToExchange
    {
        // A requirement of 0 means no exchange, even though nothing more is needed.
        get { return this.AmountRequiredToExchange > 0 && this.AmountNeededMoreToExchange == 0; }
    }

    public ConversionAttributeValue ThemeDiscount
    {
        get
        {
            var theme = this.Theme;
            var price = theme.FullPrice;
            if (this.AmountRequiredToExchange <= 0)
            {
                return new ConversionAttributeValue()
                {
                    ConversionAttribute = price.ConversionAttribute,
                    Value = 0
                };
            }

            // Clamp01 keeps the discount within the full price. For example, a price of 301 with 2
            // of 4 fragments gives a ratio of 0.5, so 150.5, rounded up to 151.
            var fragmentRatio = Mathf.Clamp01((float)this.AmountOwn / (float)this.AmountRequiredToExchange);
            var discount = (decimal)(price.Value * fragmentRatio);
            var discountCeil = decimal.Ceiling(discount);

            return new ConversionAttributeValue()
            {
                ConversionAttribute = price.ConversionAttribute,
                Value = (int)discountCeil
            };
        }
    }

    public override string ToString()
    {
        return this.DisplayName;
    }
}
