/// <summary>
/// Free-egg variant that differs from the others only by reporting the FreeEgg_C id.
/// </summary>
public class IncentActivity_FreeEgg_C : IncentActivity_FreeEggBase
{
    public IncentActivity_FreeEgg_C()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeEgg_C;
        }
    }
}
