using Server;

public class GuardianReEvolveResponse : ResponseBase
{
	public GuardianReEvolveResponse()
	{
	}
}
