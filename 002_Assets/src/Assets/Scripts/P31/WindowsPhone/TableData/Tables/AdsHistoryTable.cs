/// <summary>
/// Single Instance of an ad-history table keyed by ad id, with no server script and an unhashed
/// cache file name.
/// </summary>
public class AdsHistoryTable : TableBase
{
	public static AdsHistoryTable Instance { get; private set; }
	
	static AdsHistoryTable()
	{
		Instance = new AdsHistoryTable();

		Instance.Setup(null,
				       "adshistory.cache",
				       "AdsHistory",
				       "AdId",
				       null);
	}
	
	public AdsHistoryTable()
	{
	}
}
