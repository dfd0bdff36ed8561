/*
 * Parses every entry of the reply's "creatives" array into a ZendaToCreative array; if the key is
 * missing, the array is empty.
 */
using System.Collections.Generic;

public class ZendaToScanResponse: ZendaToResponseBase<ZendaToScanRequest> {
	public ZendaToCreative[] creatives;

	public ZendaToScanResponse() { }

	public override void ParseResult (string result)
	{
		var resultObject = MiniJSON.Deserialize(result) as Dictionary<string, object>;

		if (resultObject.ContainsKey(ZendaToResponse.RESPONSE_KEY)) {
			var creativeList = resultObject [ZendaToResponse.RESPONSE_KEY] as List<object>;
			// Each entry is serialized back to a JSON string so DeserializeFromJson can read it,
			// and the array order follows the reply.
			creatives = new ZendaToCreative[creativeList.Count];
			for (int i = 0; i < creativeList.Count; i++) {
				creatives [i] = new ZendaToCreative ();
				creatives [i].DeserializeFromJson (MiniJSON.Serialize (creativeList [i]));
			}
		} else {
			creatives = new ZendaToCreative[0];
		}

	}
}
