
/// <summary>
/// Response type that adds no fields or parsing beyond ResponseBase.
/// </summary>
public class GuardiaEliminateReIncubateCooldownResponse : ResponseBase
{
	public GuardiaEliminateReIncubateCooldownResponse()
	{
	}
}
