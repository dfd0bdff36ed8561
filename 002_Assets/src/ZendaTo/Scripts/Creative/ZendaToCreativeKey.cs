/// <summary>
/// Short string keys for a creative's id, server targeting, metadata and contents.
/// </summary>
public class ZendaToCreativeKey
{
	public const string CreativeId = "cid";
	public const string ServerTargeting = "st";
	public const string MetaData = "meta";
	public const string Contents = "con";
}
