/// <summary>
/// Holds a start time, end time and skippable flag; ToString prints both times.
/// </summary>
public class BreakTimeInfo
{
	public float startTime;
	public float endTime;
	public bool skippable;
	public BreakTimeInfo ()
	{
	}

	public override string ToString ()
	{
		return "startTime = "+startTime+" endTime = "+endTime;
	}
}
