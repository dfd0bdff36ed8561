/// <summary>
/// Free-gacha variant that differs from the others only by reporting the FreeGacha_D id.
/// </summary>
public class IncentActivity_FreeGacha_D : IncentActivity_FreeGachaBase
{
    public IncentActivity_FreeGacha_D()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeGacha_D;
        }
    }
}
