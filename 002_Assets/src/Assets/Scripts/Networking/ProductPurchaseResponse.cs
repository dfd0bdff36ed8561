/// <summary>
/// Reads a purchase reply: the new balance and its type string, the inventory and plays version
/// strings, and the played date. currentBalance stays null when the reply omits it.
/// </summary>
public class ProductPurchaseResponse : ResponseBase
{
    public int? currentBalance;
    public string inventoryVersion;
    public string playsVersion;
    public string playedDate;
    public string typeBalance;

    public ProductPurchaseResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        currentBalance = ParseIntResult("currentBalance");
        inventoryVersion = ParseStringResult("inventoryVersion");
        playsVersion = ParseStringResult("playsVersion");
        playedDate = ParseStringResult("playedDate");
        typeBalance = ParseStringResult("typeBalance");
    }
}
