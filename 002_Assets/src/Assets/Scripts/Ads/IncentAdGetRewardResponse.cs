using System.Collections.Generic;

// The answer of core/adrw: the reward granted for a fully watched incentivised ad, and the new balances.
public class IncentAdGetRewardResponse : ResponseBase {
	public int rewardAmountReceived;
	public ConversionAttribute conversionAttribute;

	protected override void CustomParse() {
		rewardAmountReceived = ParseIntResult("rewardAmountReceived", 0);
		ConversionAttribute.TryParse(ParseStringResult("conversionAttribute"), out conversionAttribute);

		Dictionary<string, object> balances = ParseJsonResult("balances");
		if (balances != null) {
			foreach (KeyValuePair<string, object> balance in balances)
				CurrencyHelper.SetCurrentAmount(balance.Key, (int)(long)balance.Value);
			CurrencyWidget.SyncAllWidgets();
		}
	}
}
