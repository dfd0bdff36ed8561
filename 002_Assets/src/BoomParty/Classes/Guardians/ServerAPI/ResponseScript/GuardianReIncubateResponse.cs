
/// <summary>
/// Applies a re-incubate reply. A recognised balanceType sets that currency to balanceValue and
/// refreshes the widgets. A present ddbItem is merged into the cached inventory table with the
/// returned inventory version before the cache is saved.
/// </summary>
public class GuardianReIncubateResponse : ResponseBase
{
	public string inventoryVersion;
	
	public string balanceType;
	public int balanceValue;
	
	protected override void CustomParse()
	{
		inventoryVersion = ParseStringResult("inventoryVersion");
		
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
			InventoryTable.Instance.ddbTable.AppendResult(json, "ddbItem", true);
			InventoryTable.Instance.recordedTableVersion = inventoryVersion;
			InventoryTable.Instance.SaveCacheFile();
		}
	}
}
