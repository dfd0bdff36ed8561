public class ZendaToEventLogResponse : ZendaToResponseBase<ZendaToEventLogRequest>
{
	/// <summary>
	/// The body is ignored. Only the ok and error flags set by the base matter.
	/// </summary>
	public override void ParseResult (string result)
	{
		// for now we don't really need anything but just a ping here
	}


}
