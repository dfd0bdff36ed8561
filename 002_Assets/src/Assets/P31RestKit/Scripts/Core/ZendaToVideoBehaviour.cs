// Whether a video ad may be skipped; a non-skippable one watched to the end is incentivised.
public enum ZendaToVideoBehaviour
{
	NotSpecified,
	Skippable,
	NonSkippable
}
