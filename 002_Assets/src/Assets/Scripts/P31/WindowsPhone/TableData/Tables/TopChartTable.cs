// The song charts (ChartId, ProductId -> Rank); the account sync names the current and previous chart.
public class TopChartTable : TableBase
{
	public static TopChartTable Instance { get; private set; }

	static TopChartTable()
	{
		Instance = new TopChartTable();

		Instance.Setup(ServerScripts.Core_TopChartQuery,
				       EncodeHelper.Md5Hash("topchart.cache"),
				       "TopCharts",
				       "ChartId",
				       "ProductId");
	}

	public TopChartTable()
	{
	}

	// The charts' ids make the version: a new current or previous chart rescans.
	public void Scan(string currentTopChart, string previousTopChart)
	{
		if (string.IsNullOrEmpty(currentTopChart))
			return;
		Scan(StringList.Encode(new string[] { currentTopChart, previousTopChart }));
	}

	string CurrentChartId
	{
		get { return string.IsNullOrEmpty(recordedTableVersion) ? null : StringList.Decode(recordedTableVersion)[0]; }
	}

	public int? GetCurrentRankRaw(string productId)
	{
		string chartId = CurrentChartId;
		DdbItem item = chartId == null ? null : ddbTable.GetItem(chartId, productId);
		return item == null ? null : item.GetAttributeIntNullable("Rank");
	}

	// The product's rank in the current chart, 0 when it is not charted.
	public int GetCurrentRank(string productId)
	{
		return GetCurrentRankRaw(productId) ?? 0;
	}
}
