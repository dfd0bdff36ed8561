/// <summary>
/// Free-gacha variant that differs from the others only by reporting the FreeGacha_C id.
/// </summary>
public class IncentActivity_FreeGacha_C : IncentActivity_FreeGachaBase
{
    public IncentActivity_FreeGacha_C()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeGacha_C;
        }
    }
}
