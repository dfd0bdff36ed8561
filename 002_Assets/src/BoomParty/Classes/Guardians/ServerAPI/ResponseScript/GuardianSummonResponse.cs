
/// <summary>
/// Applies a summon reply and exposes the new guardian's instance id, guardian id and theme id to
/// the caller. A recognised currency is set to balanceValue and wrapped in balance, which otherwise
/// stays null. A present ddbItem is merged into the cached guardian table with the returned version
/// before the cache is saved. Currency widgets are not refreshed here.
/// </summary>
public class GuardianSummonResponse : ResponseBase
{
	public string accountGuardiansVersion;
	
	public string balanceType;
	public int balanceValue;
	public ConversionAttributeValue? balance;
	
	public string guardianInstanceId;
	public string guardianId;
	public string themeId;
	
	protected override void CustomParse()
	{
		accountGuardiansVersion = ParseStringResult("accountGuardiansVersion");
		
		balanceType = ParseStringResult("balanceType");
		balanceValue = ParseIntResult("balanceValue", 0);

		guardianInstanceId = ParseStringResult("guardianInstanceId");
		guardianId = ParseStringResult("guardianId");
		themeId = ParseStringResult("themeId");
		
		ConversionAttribute balancedAttribute;
		if(ConversionAttribute.TryParse(balanceType, out balancedAttribute))
		{
			balance = new ConversionAttributeValue() {
				ConversionAttribute = balancedAttribute,
				Value = balanceValue
			};
			
			balancedAttribute.CurrentAmount = balanceValue;
		}
		
		if(json.ContainsKey("ddbItem"))
		{
			AccountGuardiansTable.Instance.ddbTable.AppendResult(json, "ddbItem", true);
			AccountGuardiansTable.Instance.recordedTableVersion = accountGuardiansVersion;
			AccountGuardiansTable.Instance.SaveCacheFile();
		}
	}
}
