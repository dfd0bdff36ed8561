// An amount of one currency or item: a price, a discount or a balance.
public struct ConversionAttributeValue
{
    public ConversionAttribute ConversionAttribute;
    public int Value;
}
