/// <summary>
/// Free-gacha variant that differs from the others only by reporting the FreeGacha_B id.
/// </summary>
public class IncentActivity_FreeGacha_B : IncentActivity_FreeGachaBase
{
    public IncentActivity_FreeGacha_B()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeGacha_B;
        }
    }
}
