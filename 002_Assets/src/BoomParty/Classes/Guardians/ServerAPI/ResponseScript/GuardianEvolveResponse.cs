
/// <summary>
/// Applies an evolve reply. When balanceType names a known currency, it sets that currency to
/// balanceValue and refreshes the currency widgets. When ddbItem is present, it merges the item
/// into the cached guardian table, stores the returned version and saves the cache.
/// </summary>
public class GuardianEvolveResponse : ResponseBase
{
	private string accountGuardiansVersion;
	private string balanceType;
	private int balanceValue;

	protected override void CustomParse()
	{
		accountGuardiansVersion = ParseStringResult("accountGuardiansVersion");
		balanceType = ParseStringResult("balanceType");
		balanceValue = ParseIntResult("balanceValue", 0);
		
		ConversionAttribute balancedAttribute;
		if(ConversionAttribute.TryParse(balanceType, out balancedAttribute))
		{
			balancedAttribute.CurrentAmount = balanceValue;
			CurrencyWidget.SyncAllWidgets();
		}
		
		if(json.ContainsKey("ddbItem"))
		{
			AccountGuardiansTable.Instance.ddbTable.AppendResult(json, "ddbItem", true);
			AccountGuardiansTable.Instance.recordedTableVersion = accountGuardiansVersion;
			AccountGuardiansTable.Instance.SaveCacheFile();
		}
	}
}
