/// <summary>
/// One slot of a random reward spin: its conversion, amount, whether it is the won slot, and the
/// balance. ToString gives, for example, "&lt;DisplayName&gt; = 50 (GET / 120)" when get is true,
/// and omits the bracket otherwise.
/// </summary>
public struct RandomRewardEntry
{
    public ConversionAttribute conversionAttribute;
    public int value;
    public bool get;
    public int balance;

    public Theme? ConvertFromTheme;

    public override string ToString()
    {
        string ret = conversionAttribute.DisplayName + " = " + value;
        if (get)
        {
            ret += " (GET / " + balance + ")";
        }

        return ret;
    }
}
