/*
 * Builds a POST to the server's "events" endpoint that carries every record of an event log file.
 * The constructor parses each record's JSON back into an object, serializes the whole list as one
 * JSON string under "EventList", and sets a JSON Content-Type header. The base class sends it
 * through MakeRequest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZendaToEventLogRequest : ZendaToRequestBase<ZendaToEventLogResponse>
{
	string REQUEST_URL = ZendaToConfig.ServerUrl + "events";
	string REQUEST_KEY = "EventList";

	Dictionary<string, string> _postBody;
	Dictionary<string, string> _postHeader;

	public ZendaToEventLogRequest(ZendaToEventLogFile logFile)
	{
		List<object> value = new List<object>();
		// A null log or one with no records leaves the list empty, so the body holds an empty JSON
		// array.
		if (logFile != null && logFile.ReadRecords().Length > 0) {
			foreach(ZendaToEventsRecord r in logFile.ReadRecords()) {
				value.Add(MiniJSON.Deserialize(r.SerializeToJson()));
			}
		}
		_postHeader = new Dictionary<string, string> ();
		_postHeader.Add ("Content-Type", "application/json");

		_postBody = new Dictionary<string, string> ();
		_postBody.Add (REQUEST_KEY, MiniJSON.Serialize(value) );

	}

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

}
