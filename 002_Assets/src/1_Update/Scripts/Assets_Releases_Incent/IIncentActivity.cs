// Marks the incentive activities IncentActivity finds and creates.
public interface IIncentActivity
{
}
