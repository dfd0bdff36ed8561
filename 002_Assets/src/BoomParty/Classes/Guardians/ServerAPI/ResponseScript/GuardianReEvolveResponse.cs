
/// <summary>
/// Response type adding nothing to ResponseBase's own parsing.
/// </summary>
public class GuardianReEvolveResponse : ResponseBase
{
	public GuardianReEvolveResponse()
	{
	}
}
