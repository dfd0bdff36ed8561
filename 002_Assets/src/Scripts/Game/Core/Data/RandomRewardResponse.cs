/*
 * Parses a random reward server reply into a RandomRewardSet and applies its currency side
 * effects: the won item's amount becomes balance plus value, and the previous spin's balance is
 * written back through CurrencyHelper. Optional keys are read only when present, and vipTimeRemain
 * stays null when its key is absent.
 */
using System.Collections.Generic;

public class RandomRewardResponse : ResponseBase
{
    public RandomRewardSet randomReward;

    public long? vipTimeRemain;

    protected override void CustomParse()
    {
        Dictionary<string, object> nextSpin = null;
        if (json != null && json.ContainsKey("nextSpin"))
        {
            // The as cast leaves nextSpin null if the value isn't a dictionary, and
            // RandomRewardSet.Parse receives that null.
            nextSpin = json["nextSpin"] as Dictionary<string, object>;
        }

        Dictionary<string, object> previousSpin = null;
        if (json != null && json.ContainsKey("previousSpin"))
        {
            previousSpin = json["previousSpin"] as Dictionary<string, object>;
        }

        if (json != null && json.ContainsKey("randomReward"))
        {
            var rewardsList = json["randomReward"] as List<object>;
            if (rewardsList != null)
            {
                randomReward = RandomRewardSet.Parse(
                    rewardsList, nextSpin, previousSpin);

                //+ Force assign conversion value.
                if (randomReward.ReceivedItem != null)
                {
                    var reward = randomReward.ReceivedItem.Value;
                    // For example, balance 120 and value 50 set CurrentAmount to 170.
                    reward.conversionAttribute.CurrentAmount = reward.balance + reward.value;
                }

                //+ Assign the PreviousSpin balance back.
                if (randomReward.PreviousSpin != null)
                {
                    var prevSpin = randomReward.PreviousSpin.Value;
                    CurrencyHelper.SetCurrentAmount(prevSpin.balanceType, null, prevSpin.balanceValue);
                }
            }
        }

        if (json != null && json.ContainsKey("vipTimeRemain"))
        {
            vipTimeRemain = ParseLongResult("vipTimeRemain");
        }
    }
}
