// How often an incentive activity can be done: Repeat comes back after its cooldown.
public enum IncentActivityType
{
    Repeat
}
