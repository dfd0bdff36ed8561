/*
 * POSTs targeting JSON under "target" to the "requests" endpoint. The parameterless constructor
 * uses a new ZendaToTargeting and adds "isScan" set to "true". The option constructor uses the
 * option's client targeting and leaves "isScan" out. The body is built in Setup, which runs from
 * GenerateRequestURL.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZendaToScanRequest : ZendaToRequestBase<ZendaToScanResponse>
{
	string REQUEST_URL = ZendaToConfig.ServerUrl + "requests";
	string REQUEST_KEY = "target";
	string REQUEST_SCAN = "isScan";

	Dictionary<string, string> _postBody;
	Dictionary<string, string> _postHeader;

	public ZendaToScanRequest() {
		defaultTargeting = new ZendaToTargeting ();
	}

	bool WithoutFiler = false;
	public ZendaToScanRequest(ZendaToShowOption option){
		WithoutFiler = true;
		defaultTargeting = option.ClientTargeting;
	}

	// Ad Unit ID
	public string PlacementId { get; private set; }

	protected override string GenerateRequestURL ()
	{
		// The base calls GenerateRequestURL before PostHeaders and PostBody, so running Setup here
		// fills both in time for MakeRequest.
		Setup ();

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

	public ZendaToTargeting defaultTargeting { get; private set; }

	public void Setup()
	{
		_postHeader = new Dictionary<string, string> ();
		_postHeader.Add ("Content-Type", "application/json");

		_postBody = new Dictionary<string, string> ();
		_postBody.Add (REQUEST_KEY, defaultTargeting.SerializeToJson());
		if (!WithoutFiler) {
			_postBody.Add (REQUEST_SCAN, "true");
		}
	}
}
