/// <summary>
/// Reads the user's region id and uses it as the app region when AppRegionMetaTable knows it,
/// otherwise uses the table's default region.
/// </summary>
public class AppRegionMetaSyncResponse : ResponseBase
{
    public string userRegionId;
    public string appRegionId;

    public AppRegionMetaSyncResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        userRegionId = ParseStringResult("userRegionId");

        if (AppRegionMetaTable.Instance.RegionExists(userRegionId))
        {
            appRegionId = userRegionId;
        }
        else
        {
            appRegionId = AppRegionMetaTable.Instance.GetDefaultRegionId();
        }
    }
}
