using Server;

public class GuardiaEliminateReIncubateCooldownResponse : ResponseBase
{
	public GuardiaEliminateReIncubateCooldownResponse()
	{
	}
}
