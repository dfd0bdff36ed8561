using UnityEngine;

/// <summary>
/// One ad session. It survives scene loads. It ends through EndSession (success path) or
/// ForceEndSession (failure path), and OnDestroy forces the failure path if neither has run.
/// </summary>
public class ZendaToSession : MonoBehaviour
{
	// For request ad
	private ZendaToRequest request;

	public ZendaToCreative AdCreative { get; private set; }

	public bool IsHidden { get; private set; }
	// Whether ad creative is ready to be displayed
	public bool IsCreativeReady { get; private set; }
	// Whether ad creative failed to be cached (eg. no internet connection)
	public bool IsCreativeFail { get; private set; }
	public bool IsIncentSuccess { get; internal set; }

	public ZendaToPlayer AdPlayer { get; set; }
	public ZendaToShowOption option { get; private set; }

	// ------------------------------

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void SetupToRequestAd(ZendaToShowOption option)
	{
		option.ClientTargeting.AssertClient();

		this.option = option;
		// Now, instantiate webservice request
		request = new ZendaToRequest();
		// Setup request data
		request.Setup(option);
		// And make request!
		request.MakeRequest(ResponseHandler, 0f);
	}

	public void SetupWithCachedCreative(ZendaToCreative adCreative, ZendaToShowOption option)
	{
		option.ClientTargeting.AssertClient();

		this.option = option;
		// The cached path gets no server response, so server targeting is merged here instead of
		// in ResponseHandler. Update picks the creative up once it reports IsReady.
		this.option.ClientTargeting.MergeTargeting(adCreative.ServerTargeting);

		// Set ad creative
		AdCreative = adCreative;

	}

	/// <summary>
	/// The request is cleared first so that OnDestroy does not abort a request that has already
	/// answered.
	/// </summary>
	private void ResponseHandler(ZendaToResponse response)
	{
		// Clean-up
		request = null;
		// If session is already ended, there is no point to continue
		if (IsSessionEnded)
			return;
		// If response is empty, end session
		if (response.creative == null)
		{
			// An empty response reports through OnFailedEvent, not OnEndedEvent.
			ForceEndSession();
			return;
		}

		// Merge client and server targetings
		option.ClientTargeting.MergeTargeting(response.creative.ServerTargeting);
		// Set ad creative
		AdCreative = response.creative;

		// And lastly, start caching the creative
		ZendaToEngine.Instance.CreativeCacher.CacheNow(AdCreative);
	}

	public void Hide()
	{
		IsHidden = true;
	}

	public void Show()
	{
		IsHidden = false;
	}

	public bool IsSessionEnded { get; private set; }
	public bool IsGameObjectDestroyed { get; private set; }

	/// <summary>
	/// Both end paths flush logged events and rescan queued requests. Only this one passes
	/// IsIncentSuccess to the developer.
	/// </summary>
	public void EndSession()
	{
		IsSessionEnded = true;

		// Tell the developer object that the session is ended
		if (option.OnEndedEvent != null)
			option.OnEndedEvent(IsIncentSuccess);
		
		// Send events
		ZendaToEventLogger.Send();

		// Scan queued request
		ZendaToEngine.Instance.Scanner.ScanQueuedRequest(1f);
	}

	public void ForceEndSession()
	{
		IsSessionEnded = true;

		// Tell the developer object that the session is ended
		if (option.OnFailedEvent != null)
			option.OnFailedEvent();

		// Send events
		ZendaToEventLogger.Send();

		// Rescan queued request
		ZendaToEngine.Instance.Scanner.ScanQueuedRequest(1f);
	}

	private void OnDestroy()
	{
		// ForceEndSession must run before option is nulled below, because it reads the option
		// callbacks.
		IsGameObjectDestroyed = true;

		if (IsSessionEnded == false)
			ForceEndSession();

		// Player cleanup
		AdPlayer = null;
		// And lastly, Destroy creative...
		if (AdCreative != null)
		{
			AdCreative.Dispose();
			AdCreative = null;
		}

		option = null;

		// A request still in flight is aborted, so it does not finish after the session has been
		// torn down.
		if (request != null)
		{
			request.Abort();
			request = null;
		}
	}

	private void Update()
	{
		// If session is ended, do nothing
		if (IsSessionEnded)
			return;

		// If already ready, we don't need to continue
		if (IsCreativeReady == true)
			return;

		// If there is no creative, skip
		if (AdCreative == null)
			return;

		// If the creative is still caching, skip
		if (AdCreative.IsCaching)
			return;

		// IsCreativeReady is set before registering, so a creative is registered to display at
		// most once. Native creatives stay hidden until the developer shows them.
		if (AdCreative.IsReady)
		{
			IsCreativeReady = true;

			// We don't call show if the creative is native ads. Developer must call it manually.
			if (AdCreative.IsNativeAd)
			{
				Hide ();
			}
			else
			{
				// Register to display
				ZendaToEngine.Instance.Displayer.RegisterToDisplay(this);
			}
		}
		else if (AdCreative.IsFailToCache)
		{
			// IsCreativeFail is set before ForceEndSession so that OnFailedEvent handlers can read
			// it.
			IsCreativeFail = true;
			ForceEndSession();
		}
	}
}
