/*
 * Holds one ad creative parsed from server JSON and downloads its content files before it can be
 * shown. DeserializeFromJson fills the id, targeting, meta texts and contents. Cache starts a
 * download for each content not yet cached and counts the pending ones, and ContentDone settles
 * the round as ready or as one more failed try. After MaxCacheTries failed rounds the creative
 * counts as failed. Abort stops the downloads, and Dispose also releases the targeting, after
 * which Cache and ContentDone do nothing.
 */
using System.Collections.Generic;
using System.Globalization;

// An ad from the ZendaTo server: its targeting, its meta texts and its files, cached before it can be shown.
public class ZendaToCreative
{
	// Cached creatives live in <CacheFolder><cid>/ (the engine deletes folders unused for 3 days).
	public const string CacheFolder = "ZendaToCache/Contents/";
	const int MaxCacheTries = 3;

	int cacheTries;
	int pendingContents;

	public string CreativeId { get; private set; }
	public ZendaToTargeting ServerTargeting { get; private set; }
	public Dictionary<string, string> MetaData { get; private set; }
	public List<ZendaToContent> Contents { get; private set; }
	public int scanOrder;

	public bool IsReady { get; private set; }
	public bool IsCaching { get; private set; }
	public bool IsFailToCache { get; private set; }
	public bool IsDisposed { get; private set; }

	public bool ShouldRetryCache
	{
		// This stays true while a round is running; Cache ignores calls made during one.
		get { return !IsReady && !IsFailToCache && !IsDisposed; }
	}

	public bool IsNativeAd
	{
		get
		{
			ZendaToCreativeFormat format = ServerTargeting.CreativeFormat;
			return format == ZendaToCreativeFormat.NativeImage || format == ZendaToCreativeFormat.NativeVideo || format == ZendaToCreativeFormat.NativeAny;
		}
	}

	// Downloads the files not cached yet; ready when all are there, failed after a few tries.
	public void Cache()
	{
		if (IsReady || IsCaching || IsDisposed)
			return;

		IsCaching = true;
		bool anyFailed = false;
		// The count starts at 1 so downloads that finish at once cannot close the round before the
		// loop has started all of them; the call after the loop removes that extra 1. Example: two
		// uncached contents give 3, and two callbacks plus that call bring it to 0. With nothing
		// to download, that call alone makes the creative ready.
		pendingContents = 1;
		foreach (ZendaToContent content in Contents)
		{
			if (content.IsCached)
				continue;
			pendingContents++;
			content.Cache((ok) =>
			{
				// The flag is shared by every callback, so one failed content fails the whole
				// round even if later ones succeed.
				anyFailed |= !ok;
				ContentDone(anyFailed);
			});
		}
		ContentDone(anyFailed);
	}

	void ContentDone(bool anyFailed)
	{
		if (--pendingContents > 0 || IsDisposed)
			return;

		IsCaching = false;
		if (!anyFailed)
		{
			IsReady = true;
		}
		else if (++cacheTries >= MaxCacheTries)
		{
			// Only the third failed round sets this; before then ShouldRetryCache stays true, so
			// Cache can be called again.
			IsFailToCache = true;
		}
	}

	public void Abort()
	{
		foreach (ZendaToContent content in Contents)
			content.Abort();
		pendingContents = 0;
		IsCaching = false;
	}

	public void Dispose()
	{
		if (IsDisposed)
			return;
		Abort();
		IsDisposed = true;
		ServerTargeting.Dispose();
	}

	// {"cid":..,"st":{targeting},"meta":{key:text},"con":[{content},..]}
	public void DeserializeFromJson(string jsonString)
	{
		// A result that is not a JSON object becomes an empty dictionary, so each field below gets
		// its empty default.
		Dictionary<string, object> j = MiniJSON.Deserialize(jsonString) as Dictionary<string, object> ?? new Dictionary<string, object>();

		CreativeId = j.TryGetDictionary<string>(ZendaToCreativeKey.CreativeId);

		ServerTargeting = new ZendaToTargeting();
		// The targeting is written back to text because ZendaToTargeting parses from a string.
		ServerTargeting.DeserializeFromJson(MiniJSON.Serialize(j.TryGetDictionary<Dictionary<string, object>>(ZendaToCreativeKey.ServerTargeting)));

		MetaData = ToStrings(j.TryGetDictionary<Dictionary<string, object>>(ZendaToCreativeKey.MetaData)) ?? new Dictionary<string, string>();

		Contents = new List<ZendaToContent>();
		List<object> contents = j.TryGetDictionary<List<object>>(ZendaToCreativeKey.Contents);
		if (contents != null)
		{
			foreach (object content in contents)
				Contents.Add(new ZendaToContent(CreativeId, (Dictionary<string, object>)content));
		}
	}

	internal static Dictionary<string, string> ToStrings(Dictionary<string, object> json)
	{
		if (json == null)
			return null;
		Dictionary<string, string> texts = new Dictionary<string, string>();
		foreach (KeyValuePair<string, object> pair in json)
			texts[pair.Key] = System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
		return texts;
	}
}
