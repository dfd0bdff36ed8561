/*
 * Records the products owned per account in a cached table keyed by account id and product id.
 * AddInventory appends a server result, and only when the append returns a non-negative value does
 * it store the new version and save the cache. The lookups scan every cached item for a range key
 * equal to the product id and ignore the hash key.
 */
using System.Collections.Generic;

public class InventoryTable : TableBase
{
	public static InventoryTable Instance { get; private set; }
	
	static InventoryTable()
	{
		Instance = new InventoryTable();

		Instance.Setup(ServerScripts.Core_GenericQuery,
				       EncodeHelper.Md5Hash("inventory.cache"),
				       "Inventories", 
				       "AccountId",
				       "ProductId");
	}

	public InventoryTable()
	{
	}

	public void AddInventory(Dictionary<string, object> json, string inventoryVersion)
	{
		if(ddbTable.AppendResult(json) >= 0)
		{
			this.recordedTableVersion = inventoryVersion;
			SaveCacheFile();
		}
	}

	public bool HasProduct(string productId)
	{
		foreach (var item in this.ddbTable.Items) 
		{
			if (item.GetRangeKey() == productId) 
			{
				return true;
			}
		}

		return false;
	}

	public DdbItem GetProduct(string productId)
	{
		foreach (var item in this.ddbTable.Items) 
		{
			if (item.GetRangeKey() == productId) 
			{
				return item;
			}
		}

		return null;
	}

	public string GetPurchaseDate(string productId)
	{
		var item = GetProduct(productId);
		if (item == null)
		{
			// An unowned product gives null.
			return null;
		}
		
		return item.GetAttribute("PurchaseDate");
	}
}
