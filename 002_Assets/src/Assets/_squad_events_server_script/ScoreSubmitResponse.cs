/*
 * Parses a score submission reply. Typed fields come from JsonUtility over the raw JSON text,
 * while guardian and theme items are read from the json dictionary and merged into the account
 * tables. Each affected table cache is then saved with the version sent in the same reply.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ScoreSubmitResponse : ResponseBase
{
	public string scoresVersion;
	public int? expTotal;
	public int? expGain;
	public int? tcTotal;
	public int? tcGain;
	public ScoreSubmitResponse_Base parsedJSON;

    protected override void CustomParse()
	{
		parsedJSON = JsonUtility.FromJson<ScoreSubmitResponse_Base>(jsonString);

		scoresVersion = parsedJSON.scoresVersion;
		expTotal = parsedJSON.expTotal;
		expGain = parsedJSON.expGain;
		tcTotal = parsedJSON.tcTotal;
		tcGain = parsedJSON.tcGain;
		// A null expGain is tracked as 0.
		MeldaniaAnalyticsTagManager.TrackEventPlayer("gain", "exp", expGain.GetValueOrDefault());

		if (json.ContainsKey("guardians"))
		{
			var list = json["guardians"] as List<object>;
			if (list != null)
			{
				foreach(var dic in list)
				{
					AccountGuardiansTable.Instance.ddbTable.AppendResult(dic as Dictionary<string, object>, "ddbItem");
				}
				
				AccountGuardiansTable.Instance.recordedTableVersion = parsedJSON.accountGuardiansVersion;
				AccountGuardiansTable.Instance.SaveCacheFile();
			}
		}
		
		if (json.ContainsKey("themeDdbItem"))
		{
			InventoryTable.Instance.ddbTable.AppendResult(json, "themeDdbItem");
			
			InventoryTable.Instance.recordedTableVersion = parsedJSON.inventoryVersion;
			InventoryTable.Instance.SaveCacheFile();
		}

		// Records the hatched guardian only when hatching, just hatched and an instance ID are all
		// present.
		if (parsedJSON.isHatching && parsedJSON.eggJustHatched && !string.IsNullOrEmpty(parsedJSON.hatchedGuardianInstanceId))
		{
			GuardianOrderCache.Append(parsedJSON.themeProductId, parsedJSON.hatchedGuardianInstanceId);
		}
	}
}
