/// <summary>
/// Reads music label records by label id from a table cached through the single Instance, keyed by
/// id alone with no range key. GetMusicLabel fetches the item, and the name and link getters each
/// return one of its attributes ("Name", "Facebook", "Twitter"), or null when the id is unknown.
/// </summary>
public class MusicLabelsTable : TableBase
{
	public static MusicLabelsTable Instance { get; private set; }
	
	static MusicLabelsTable()
	{
		Instance = new MusicLabelsTable();
		
		Instance.Setup(ServerScripts.Core_GenericScan,
				       EncodeHelper.Md5Hash("musiclabels.cache"),
				       "MusicLabels",
				       "LabelId",
				       null);
	}
	
	public MusicLabelsTable()
	{
	}

	public DdbItem GetMusicLabel(string musicLabelId)
	{
		return ddbTable.GetItem(musicLabelId, null);
	}

	public string GetMusicLabelName(string musicLabelId) 
	{
		DdbItem item = GetMusicLabel(musicLabelId);
		if (item == null)
		{
			return null;
		}

		return item.GetAttribute("Name");
	}

	public string GetFacebookURL(string musicLabelId) 
	{
		DdbItem item = GetMusicLabel(musicLabelId);
		if (item == null)
		{
			return null;
		}

		return item.GetAttribute("Facebook");
	}

	public string GetTwitterURL(string musicLabelId) 
	{
		DdbItem item = GetMusicLabel(musicLabelId);
		if (item == null)
		{
			return null;
		}

		return item.GetAttribute("Twitter");
	}
}
