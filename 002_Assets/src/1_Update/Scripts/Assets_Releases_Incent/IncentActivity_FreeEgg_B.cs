/// <summary>
/// Free-egg variant that differs from the others only by reporting the FreeEgg_B id.
/// </summary>
public class IncentActivity_FreeEgg_B : IncentActivity_FreeEggBase
{
    public IncentActivity_FreeEgg_B()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeEgg_B;
        }
    }
}
