/// <summary>
/// Base for free-gacha activities that repeat and count as eligible whenever the inherited
/// IsReadyToPerformNextActivity check passes; the signal and reward hooks do nothing.
/// </summary>
public abstract class IncentActivity_FreeGachaBase : IncentActivityBase
{
    protected IncentActivity_FreeGachaBase()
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
/// Concrete variant registered by IncentActivity; it only supplies the FreeGacha_A id.
/// </summary>
public class IncentActivity_FreeGacha_A : IncentActivity_FreeGachaBase
{
    public IncentActivity_FreeGacha_A()
    {
    }

    public override IncentActivityId IncentActivityId
    {
        get
        {
            return IncentActivityId.FreeGacha_A;
        }
    }
}
