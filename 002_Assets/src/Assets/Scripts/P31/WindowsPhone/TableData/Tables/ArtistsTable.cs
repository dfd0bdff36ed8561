/// <summary>
/// Reads artist records by artist id from a table cached through the single Instance, keyed by id
/// alone with no range key. GetArtist fetches the item, and each other getter returns one of its
/// attributes ("Name", "Facebook", "Twitter"), or null when the id is unknown.
/// </summary>
public class ArtistsTable : TableBase
{
	public static ArtistsTable Instance { get; private set; }
	
	static ArtistsTable()
	{
		Instance = new ArtistsTable();

		Instance.Setup(ServerScripts.Core_GenericScan,
				       EncodeHelper.Md5Hash("artists.cache"),
				       "Artists",
				       "ArtistId",
				       null);
	}
	
	public ArtistsTable()
	{
	}

	public DdbItem GetArtist(string artistId)
	{
		return ddbTable.GetItem(artistId, null);
	}

	public string GetArtistName(string artistId) 
	{
		DdbItem item = GetArtist(artistId);
		if (item == null)
		{
			return null;
		}

		return item.GetAttribute("Name");
	}

	public string GetFacebookURL(string artistId) 
	{
		DdbItem item = GetArtist(artistId);
		if (item == null)
		{
			return null;
		}

		return item.GetAttribute("Facebook");
	}

	public string GetTwitterURL(string artistId) 
	{
		DdbItem item = GetArtist(artistId);
		if (item == null)
		{
			return null;
		}

		return item.GetAttribute("Twitter");
	}
}
