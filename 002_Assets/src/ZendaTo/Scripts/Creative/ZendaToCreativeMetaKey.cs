/// <summary>
/// Short string keys for creative metadata: the video and image skip countdowns, an auto-close
/// countdown, an external URL, a label, a graph id, a hide-video-URL entry and the texts shown to
/// the player.
/// </summary>
public class ZendaToCreativeMetaKey
{
	public const string VideoSkipCountDown = "vidskip";
	public const string ImageSkipCountDown = "imgskip";
	public const string ImageAutoCloseCountDown = "autoclose";
	public const string ExternalAdUrl = "url";
	public const string AdLabel = "label";
	public const string AdFacebookOpenGraphId = "fbogid";
	public const string HideVideoURL = "vid_hideurl";
	public const string SeeMoreText = "seemore_text";
	public const string SkipInText = "skipin_text";
	public const string EndInText = "endin_text";
	public const string SkipNowText = "skip_text";
	public const string SecondsText = "second_text";
}
