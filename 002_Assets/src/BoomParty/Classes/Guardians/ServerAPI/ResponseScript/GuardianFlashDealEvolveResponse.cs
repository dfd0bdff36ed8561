using Server;

public class GuardianFlashDealEvolveResponse : ResponseBase
{
	public GuardianFlashDealEvolveResponse()
	{
	}
}
