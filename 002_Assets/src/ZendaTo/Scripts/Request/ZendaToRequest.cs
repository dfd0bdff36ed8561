/*
 * Builds the POST to the server's "requests" endpoint, with a show option's client targeting
 * serialized as JSON under "target".
 */
using System;
using System.Collections.Generic;

public class ZendaToRequest : ZendaToRequestBase<ZendaToResponse>
{
	string REQUEST_URL = ZendaToConfig.ServerUrl + "requests";
	string REQUEST_KEY = "target";

	Dictionary<string, string> _postBody;
	Dictionary<string, string> _postHeader;

	public ZendaToRequest() { }

	protected override string GenerateRequestURL ()
	{
		return REQUEST_URL;
	}

	protected override Dictionary<string, string> PostBody()
	{
		return _postBody;
	}

	protected override Dictionary<string, string> PostHeaders()
	{
		return _postHeader;
	}

	/// <summary>
	/// Must run before MakeRequest; until then PostBody and PostHeaders return null, and the base
	/// sends neither.
	/// </summary>
	public void Setup(ZendaToShowOption option)
	{
		_postHeader = new Dictionary<string, string> ();
		_postHeader.Add ("Content-Type", "application/json");

		_postBody = new Dictionary<string, string> ();
		_postBody.Add (REQUEST_KEY, option.ClientTargeting.SerializeToJson());
	}

}
