// The incentive activities' settings, one item per IncentActivityId (see IncentActivityBase).
public class IncentActivityTable : TableBase
{
	public static IncentActivityTable Instance { get; private set; }

	static IncentActivityTable()
	{
		Instance = new IncentActivityTable();

		// The table is scanned through the generic scan script into table IncentActivity, with
		// hash key IncentActivityId and no range key.
		Instance.Setup(ServerScripts.Core_GenericScan,
				       EncodeHelper.Md5Hash("incentactivity.cache"),
				       "IncentActivity",
				       "IncentActivityId",
				       null);
	}

	public DdbItem GetActivity(IncentActivityId incentActivityId)
	{
		// Items are keyed by the enum member's name as the hash key.
		return ddbTable.GetItem(incentActivityId.ToString(), null);
	}
}
