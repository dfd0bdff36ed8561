/// <summary>
/// Free-egg variant that differs from the others only by reporting the FreeEgg_D id.
/// </summary>
public class IncentActivity_FreeEgg_D : IncentActivity_FreeEggBase
{
    public IncentActivity_FreeEgg_D()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeEgg_D;
        }
    }
}
