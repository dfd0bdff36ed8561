/// <summary>
/// Reads the paging state of a scan reply: whether more results follow, and the last hash and range
/// keys reached.
/// </summary>
public class GenericScanResponse : ResponseBase
{
    public bool? hasNext;
    public string lastHash;
    public string lastRange;

    public GenericScanResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        hasNext = ParseBooleanResult("hasNext");
        lastHash = ParseStringResult("lastHash");
        lastRange = ParseStringResult("lastRange");
    }
}
