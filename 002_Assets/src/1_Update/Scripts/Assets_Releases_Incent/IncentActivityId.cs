// The incentive activities; the names are the keys of the IncentActivity and AccountIncentActivity tables.
public enum IncentActivityId
{
    IncentAdsDailyFreeVIP,
    FreeEgg_A,
    FreeEgg_B,
    FreeEgg_C,
    FreeEgg_D,
    FreeGacha_A,
    FreeGacha_B,
    FreeGacha_C,
    FreeGacha_D
}
