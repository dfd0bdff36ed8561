/// <summary>
/// Reads the reply to a play request: version and date strings, the request id, the play code and
/// the product id, and three nullable currency counts. A nullable field is null when its key is
/// missing or has the wrong JSON type, so callers can tell absence from zero.
/// </summary>
public class PlayRequestResponse : ResponseBase
{
    public string playsVersion;
    public int? currentThapPoint;
    public int? currentThapCoin;
    public int? currentTmTicket;
    public string playedDate;
    public string playRequestId;
    public string playCode;
    public string productId;

    public PlayRequestResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        playsVersion = ParseStringResult("playsVersion");
        currentThapPoint = ParseIntResult("currentThapPoint");
        currentThapCoin = ParseIntResult("currentThapCoin");
        currentTmTicket = ParseIntResult("currentTmTicket");
        playedDate = ParseStringResult("playedDate");
        playRequestId = ParseStringResult("playRequestId");
        playCode = ParseStringResult("playCode");
        productId = ParseStringResult("productId");
    }
}
