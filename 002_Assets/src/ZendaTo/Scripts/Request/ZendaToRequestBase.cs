/*
 * The non-generic base gives responses a common request type and stores the URL last sent. The
 * generic base runs a single request. MakeRequest gathers the URL, headers and body from subclass
 * overrides, passes them to UnityIO.Load as an IOInstruction, and keeps the job. IOCallback builds
 * a TResponse, links it to this request, marks it ok or error, lets it parse the WWW text on
 * success, and passes it to the stored callback. ZendaToResponse, also here, keeps the first
 * creative from a reply.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public abstract class ZendaToRequestBase
{
	protected abstract string GenerateRequestURL();
	protected ZendaToRequestBase() { }
	public string CachedRequestURL { get; protected set; }
}

public abstract class ZendaToRequestBase<TResponse>
	: ZendaToRequestBase
	where TResponse : ZendaToResponseBase, new()
{
	bool requestMade = false;
	Action<TResponse> callback;

	IOJob job;

	protected abstract Dictionary<string, string> PostBody();
	protected abstract Dictionary<string, string> PostHeaders();

	protected ZendaToRequestBase() { }

	public float TotalRequestTime { get; private set; }

	public void MakeRequest (Action<TResponse> callback, float timeOut = 0f)
	{
		// Each instance sends only once; a repeat call gets a null response immediately.
		if (requestMade) {
			callback (null);
			return;
		}
			
		requestMade = true;
		this.callback = callback;

		var needRequestURL = GenerateRequestURL ();

		IOInstruction instruction = new IOInstruction();
		instruction.absoluteUri = needRequestURL;

		var needHeaders = PostHeaders();
		if (needHeaders != null)
		{
			instruction.wwwHeaders = needHeaders;
		}

		Dictionary<string, string> needBody = PostBody();
		if(needBody != null)
		{
			instruction.wwwBody = needBody;
		}

		instruction.callback = IOCallback;

		job = UnityIO.Load(instruction);

		CachedRequestURL = needRequestURL;
	}

	public void Abort()
	{
		// Does nothing before MakeRequest or after the callback has cleared the job.
		if (job != null) {
			job.Abort ();
			job = null;
		}
	}

	void IOCallback(IOJob job)
	{
		TResponse result = new TResponse ();
		result.request = this;

		// A job that is neither done-success nor done-failure still reaches the callback, with
		// both ok and error false.
		if (job.IsDoneSuccess) {
			result.ok = true;
			result.ParseResult ((job.Asset as WWW).text);

		} else if (job.IsDoneFailure) {
			result.error = true;
		}
		callback (result);
		this.job = null;
	}
}

public class ZendaToResponse: ZendaToResponseBase<ZendaToRequest> {
	public const string RESPONSE_KEY = "creatives";

	public ZendaToResponse() { }
	public ZendaToCreative creative { get; private set; }

	public override void ParseResult (string result)
	{
		// Only the first creative is kept; a missing "creatives" key or an empty list leaves
		// creative null.
		var resultObject = MiniJSON.Deserialize(result) as Dictionary<string, object>;

		if (resultObject.ContainsKey(RESPONSE_KEY)) {
			var creativeList = resultObject [RESPONSE_KEY] as List<object>;
			if (creativeList.Count > 0) {
				creative = new ZendaToCreative ();
				creative.DeserializeFromJson (MiniJSON.Serialize (creativeList [0]));
			}
		}
	}

}
