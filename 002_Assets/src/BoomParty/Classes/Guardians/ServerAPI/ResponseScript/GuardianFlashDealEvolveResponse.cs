
/// <summary>
/// Response type with no fields or parsing beyond ResponseBase.
/// </summary>
public class GuardianFlashDealEvolveResponse : ResponseBase
{
	public GuardianFlashDealEvolveResponse()
	{
	}
}
