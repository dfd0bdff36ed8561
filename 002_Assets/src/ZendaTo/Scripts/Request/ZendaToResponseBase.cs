/// <summary>
/// Fields shared by all responses: ok on success, error on failure, and the request that made them,
/// which the generic subclass returns cast to its type.
/// </summary>
public abstract class ZendaToResponseBase
{
	public object request;
	public bool ok;
	public bool error;

	public abstract void ParseResult(string result);

	protected ZendaToResponseBase() { }
}

public abstract class ZendaToResponseBase<TRequest>
	: ZendaToResponseBase
	where TRequest : ZendaToRequestBase
{
	protected ZendaToResponseBase() { }
	public new TRequest request { get { return (TRequest)base.request; } }
}
