/*
 * Applies a release reply: it records the new currency amount, also exposing it as balance, and
 * removes the released guardian from the cached guardian table. balanceReceived is parsed with a
 * default of 0 and is only exposed to callers.
 */
using System.Collections.Generic;

public class GuardianReleaseResponse : ResponseBase
{
	public string accountGuardiansVersion;
	
	public string balanceType;
	public int balanceValue;
	public int balanceReceived;
	public ConversionAttributeValue? balance;
	
	public string releasedGuardianInstanceId;
	public string releasedAccountId;
	
	protected override void CustomParse()
	{
		accountGuardiansVersion = ParseStringResult("accountGuardiansVersion");
		
		balanceType = ParseStringResult("balanceType");
		balanceValue = ParseIntResult("balanceValue", 0);
		balanceReceived = ParseIntResult("balanceReceived", 0);
		
		ConversionAttribute balancedAttribute;
		if(ConversionAttribute.TryParse(balanceType, out balancedAttribute))
		{
			// balance stays null when balanceType is not a known currency.
			balance = new ConversionAttributeValue() {
				ConversionAttribute = balancedAttribute,
				Value = balanceValue
			};
			
			balancedAttribute.CurrentAmount = balanceValue;
			CurrencyWidget.SyncAllWidgets();
		}
		
		releasedGuardianInstanceId = ParseStringResult("releasedGuardianInstanceId");
		releasedAccountId = ParseStringResult("releasedAccountId");
		// Both ids are required; if either is missing, the table, its version and its cache file
		// are left as they were.
		if(!string.IsNullOrEmpty(releasedGuardianInstanceId) && !string.IsNullOrEmpty(releasedAccountId))
		{
			AccountGuardiansTable.Instance.ddbTable.Remove(releasedAccountId, releasedGuardianInstanceId);
			AccountGuardiansTable.Instance.recordedTableVersion = accountGuardiansVersion;
			AccountGuardiansTable.Instance.SaveCacheFile();
		}
	}
}
