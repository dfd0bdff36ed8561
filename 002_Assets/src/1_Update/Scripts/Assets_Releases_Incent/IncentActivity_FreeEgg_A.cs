/// <summary>
/// Base for free-egg activities that repeat and count as eligible whenever the inherited
/// IsReadyToPerformNextActivity check passes; the signal and reward hooks do nothing.
/// </summary>
public abstract class IncentActivity_FreeEggBase : IncentActivityBase
{
    protected IncentActivity_FreeEggBase()
    {
    }

    public override void SignalActivityPerformed()
    {
    }

    protected override void OnRewardReceived()
    {
    }

    public override IncentActivityType IncentActivityType
    {
        get
        {
            return IncentActivityType.Repeat;
        }
    }

    public override bool IsEligibleToGetReward
    {
        get
        {
            return IsReadyToPerformNextActivity;
        }
    }
}

/// <summary>
/// Concrete variant registered by IncentActivity; it only supplies the FreeEgg_A id.
/// </summary>
public class IncentActivity_FreeEgg_A : IncentActivity_FreeEggBase
{
    public IncentActivity_FreeEgg_A()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeEgg_A;
        }
    }
}
