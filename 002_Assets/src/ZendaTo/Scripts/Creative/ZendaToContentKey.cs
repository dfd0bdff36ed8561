/// <summary>
/// Short string keys that name a content entry's id, file URL, size, version and metadata.
/// </summary>
public class ZendaToContentKey
{
	public const string contentId = "conid";
	public const string fileURL = "url";
	public const string fileSize = "size";
	public const string fileVersion = "v";
	public const string metaData = "meta";
}
