/// <summary>
/// Looks up achievement definitions by achievement id from a table cached through the single
/// Instance, keyed by id alone with no range key, and exposes each item's raw "Rewards" attribute.
/// </summary>
public class AchievementsTable : TableBase
{
	public static AchievementsTable Instance { get; private set; }
	
	static AchievementsTable()
	{
		Instance = new AchievementsTable();
		
		Instance.Setup(ServerScripts.Core_GenericScan,
				       EncodeHelper.Md5Hash("achievements.cache"),
				       "Achievements",
				       "AchievementId",
				       null);
	}
	
	public AchievementsTable()
	{
	}

	public DdbItem GetAchivement(string achievementId)
	{
		return ddbTable.GetItem(achievementId, null);
	}

	public bool Exists(string achievementId) 
	{
		return (GetAchivement(achievementId) != null);
	}

	public string GetRewardsJSON(string achievementId)
	{
		DdbItem item = GetAchivement(achievementId);
		if (item == null)
		{
			// An unknown id gives null.
			return null;
		}

		return item.GetAttribute("Rewards");
	}
}
