/// <summary>
/// Reads the reply to a redeem request. Point counts, VIP time remaining and extension days are
/// nullable, and three flags describe how the receipt was handled.
/// </summary>
public class RedeemResponse : ResponseBase
{
    public string iapid;
    public int? currentThapPoint;
    public int? gainThapPoint;
    public int? newThapPoint;
    public long? timeRemain; // VIP
    public int? extensionDays;
    public bool notNeedRestore;
    public bool invalidReceipt;
    public bool redundantRedeem;

    public RedeemResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        iapid = ParseStringResult("iapid");
        currentThapPoint = ParseIntResult("currentThapPoint");
        gainThapPoint = ParseIntResult("gainThapPoint");
        newThapPoint = ParseIntResult("newThapPoint");
        timeRemain = ParseLongResult("timeRemain");
        extensionDays = ParseIntResult("extensionDays");

        // Read as a nullable and then collapsed, so a missing or non-boolean value counts as
        // false, the same as the two flags below.
        bool? ba = ParseBooleanResult("notNeedRestore");
        notNeedRestore = (ba != null && ba.Value == true);

        invalidReceipt = ParseBooleanResult("invalidReceipt", false);
        redundantRedeem = ParseBooleanResult("redundantRedeem", false);
    }
}
