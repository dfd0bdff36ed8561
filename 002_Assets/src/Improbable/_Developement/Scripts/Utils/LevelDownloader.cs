/*
 * Downloads one product's assets and keeps them for lookup by name or key: loose audio, sequence
 * and graphic files, level and skin bundles, guardian bundles and an optional background YouTube
 * video. The static Download call creates a GameObject with a LevelDownloader component that holds
 * one LevelDownloadTransaction. Unity's per-frame Update on that component drives the transaction.
 * The transaction issues all requests on its first tick and marks itself done once every pending
 * dictionary, flag and counter has drained. Each completion callback moves its
 * FileManagerTransaction from a pending dictionary to a finished one. FinalizeDownload then turns
 * those into bytes, textures, clips and bundles, which the Get methods read until Dispose releases
 * them. When the transaction ends, the component calls the caller's callback and destroys its
 * GameObject; destroying it early aborts a started transaction.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using System;
using Newtonsoft.Json;

/// <summary>
/// Component that ticks a single transaction every frame and removes its own GameObject once that
/// transaction ends.
/// </summary>
public class LevelDownloader : MonoBehaviour {

	/// <summary>
	/// Set to null before the GameObject is destroyed, so OnDestroy returns at once and does not
	/// touch a transaction that has already completed.
	/// </summary>
	LevelDownloadTransaction transaction;

	/// <summary>
	/// Overload without skin product or guardians: it passes null for both, so no guardian bundles
	/// are requested.
	/// </summary>
	public static LevelDownloadTransaction Download(string productId, Action<LevelDownloadTransaction> callback, params string[] selectKeys)
	{
		return Download(productId, null, null, callback, selectKeys);
	}

	public static LevelDownloadTransaction Download(string productId, string skinProductId, string[] guardianIds, Action<LevelDownloadTransaction> callback, params string[] selectKeys)
	{
		// The name joins the product id, a random float and each select key, e.g. product "p1"
		// with keys "a" and "b" gives "Download_p1_<random>_a_b"; because of the random part,
		// repeated calls for the same product normally get separate GameObjects.
		string transactionName = "Download_" + productId + "_" + UnityEngine.Random.value;

		if (selectKeys != null && selectKeys.Length > 0)
		{
			foreach(var key in selectKeys)
			{
				transactionName += "_" + key;
			}
		}
		
		// If an object with this name already exists, its component and current transaction are
		// reused, and the callback and keys passed to this call are ignored.
		GameObject gameObject = GameObject.Find(transactionName);
		if (gameObject == null)
		{
			gameObject = new GameObject(transactionName);
			gameObject.AddComponent<LevelDownloader>();
		}		
		
		LevelDownloader d_ = gameObject.GetComponent<LevelDownloader>();
		// A new component has no transaction yet, so one is created here; it does not start until
		// the component's first Update.
		if (d_.transaction == null)
        {
            Debug.Log("-------productId " + productId + " | skinProductId " + skinProductId);
			d_.transaction = new LevelDownloadTransaction(productId, skinProductId, guardianIds, callback, selectKeys);
		}
		
		return d_.transaction;
	}
		
	/// <summary>
	/// Unity calls this every frame. The transaction is ticked while it is active, and on the frame
	/// it reports done or disposed, the callback runs once, the field is cleared and the host is
	/// destroyed. Nothing here calls FinalizeDownload, so finished files stay in the finished
	/// dictionaries until the caller does so.
	/// </summary>
	void Update()
	{
		if (transaction == null) return;
		
		if (!transaction.IsDone && !transaction.IsDisposed) {
			transaction.Update();
		}
		
		if (transaction.IsDone || transaction.IsDisposed) {
			if (transaction.callback != null) transaction.callback(transaction);
			
			transaction = null;
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Runs when the GameObject is destroyed early, for example with its scene; a started but
	/// unfinished transaction is aborted, and its callback is never invoked because Update no
	/// longer runs.
	/// </summary>
	void OnDestroy()
	{
		if (transaction == null) return;
		if (transaction.IsStarted && !transaction.IsDone) {
			transaction.Abort();
		}
	}
}

/// <summary>
/// Tracks every request for one product. For each category it counts requests started, finished,
/// succeeded and failed, and it serves the loaded assets through the Get methods.
/// </summary>
public class LevelDownloadTransaction : ILevelAssets {
	public LevelDownloadTransaction(string productId, string skinProductId, string[] guardianIds, Action<LevelDownloadTransaction> callback, params string[] selectKeys)
	{
		this.ProductId = productId;
		this.SkinProductId = skinProductId;
		this.GuardianIds = guardianIds;
		this.callback = callback;
		// selectKeys stays null when no keys are given, which Start treats as accepting every
		// attribute; a non-empty list limits the requests to those attribute keys.
		if (selectKeys != null && selectKeys.Length > 0)
		{
			this.selectKeys = new List<string>(selectKeys);
		}
	}
	
	public string ProductId { get; private set; }
    public string SkinProductId { get; private set; }
    public string[] GuardianIds { get; private set; }
	public bool IsStarted { get; private set; }
	public bool IsDone { get; private set; }
	public bool IsAborted { get; private set; }
	public bool IsSuccess { get; private set; }
	public bool IsFail { get; private set; }
	public bool IsDisposed { get; private set; }
	public string ErrorMessage { get; private set; }
	/// <summary>
	/// Becomes true as soon as any created request is not served from the local cache, meaning at
	/// least one file needs a real download.
	/// </summary>
	public bool HasFileToDownload { get; private set; }
	
	/// <summary>
	/// Per-category counters: Count rises when a request is created, and DoneCount with either
	/// SuccessCount or FailCount rises in its completion callback, so DoneCount equals SuccessCount
	/// plus FailCount.
	/// </summary>
	public int sequenceCount = 0;
	public int sequenceDoneCount = 0;
	public int sequenceSuccessCount = 0;
	public int sequenceFailCount = 0;
	/// <summary>
	/// Pending requests keyed by product attribute key; each callback removes its own entry, so an
	/// empty dictionary means every request of this kind has reported back.
	/// </summary>
	Dictionary<string, FileManagerTransaction> sequenceTransactions = new Dictionary<string, FileManagerTransaction>();

	public int graphicCount = 0;
	public int graphicDoneCount = 0;
	public int graphicSuccessCount = 0;
	public int graphicFailCount = 0;
	Dictionary<string, FileManagerTransaction> graphicTransactions = new Dictionary<string, FileManagerTransaction>();

	public int audioCount = 0;
	public int audioDoneCount = 0;
	public int audioSuccessCount = 0;
	public int audioFailCount = 0;
	Dictionary<string, FileManagerTransaction> audioTransactions = new Dictionary<string, FileManagerTransaction>();
	
	public int levelbundleCount = 0;
	public int levelbundleDoneCount = 0;
	public int levelbundleSuccessCount = 0;
	public int levelbundleFailCount = 0;
    Dictionary<string, FileManagerTransaction> levelbundleTransactions = new Dictionary<string, FileManagerTransaction>();

    public int skinbundleCount = 0;
    public int skinbundleDoneCount = 0;
    public int skinbundleSuccessCount = 0;
    public int skinbundleFailCount = 0;
    Dictionary<string, FileManagerTransaction> skinbundleTransactions = new Dictionary<string, FileManagerTransaction>();

    public int guardianbundleCount = 0;
    public int guardianbundleDoneCount = 0;
    public int guardianbundleSuccessCount = 0;
    public int guardianbundleFailCount = 0;
    /// <summary>
    /// Guardian requests have no dictionary: this count rises when a request starts and falls when
    /// its result arrives, and Update waits for it to reach zero.
    /// </summary>
    public int guardianbundleDownloadingCount = 0;
    
    // Tmp/Unmanaged Data
	Dictionary<string, FileManagerTransaction> finishedSequenceTransactions = new Dictionary<string, FileManagerTransaction>();
	/// <summary>
	/// Finished requests wait in these dictionaries, with their own disposal suppressed, until
	/// FinalizeDownload converts their data and disposes them.
	/// </summary>
	Dictionary<string, FileManagerTransaction> finishedGraphicTransactions = new Dictionary<string, FileManagerTransaction>();
	Dictionary<string, FileManagerTransaction> finishedAudioTransactions = new Dictionary<string, FileManagerTransaction>();
	Dictionary<string, FileManagerTransaction> finishedLevelBundleTransactions = new Dictionary<string, FileManagerTransaction>();
	Dictionary<string, FileManagerTransaction> finishedSkinBundleTransactions = new Dictionary<string, FileManagerTransaction>();

	// Don't dispose any memory until Dispose() is called, otherwise the sequence array and texture loaded data will be release
	Dictionary<string, byte[]> downloadedSequence = new Dictionary<string, byte[]>();
	/// <summary>
	/// Converted results, keyed like the pending dictionaries; Dispose destroys the textures and
	/// clips and unloads the bundles.
	/// </summary>
	Dictionary<string, Texture2D> downloadedGraphic = new Dictionary<string, Texture2D>();
	Dictionary<string, AudioClip> downloadedAudio = new Dictionary<string, AudioClip>();
	Dictionary<string, AssetBundle> downloadedLevelBundle = new Dictionary<string, AssetBundle>();
    Dictionary<string, AssetBundle> downloadedSkinBundle = new Dictionary<string, AssetBundle>();
    
    // for handling Youtube videos
    bool useYoutubeVideo = false;
    /// <summary>
    /// requestingYoutubeUrl is set while a stream URL is awaited and downloadingYoutube while the
    /// video is cached locally; each holds back completion in Update until its callback clears it.
    /// </summary>
    bool requestingYoutubeUrl = false;
    bool downloadingYoutube = false;
    bool downloadYoutubeFail = false;
    /// <summary>
    /// The IO job handed over by the caching call: YoutubeVideoProgress reads its progress and
    /// Abort cancels it. The completion callback resets it to null.
    /// </summary>
    Meldania.Engine.IO.IOJob youtubeVideoJob;
    YoutubeQualityPreset youtubeQuality;
    string downloadedYoutubeVideoId;
    /// <summary>
    /// Holds either the stream URL or the absolute URI of the cached file; when a video is used,
    /// success requires this to be non-empty.
    /// </summary>
    string downloadedYoutubeVideoAbsoluteUri;

    // check for success by combining all files
    // finish downloading or fail
	internal Action<LevelDownloadTransaction> callback;

	/// <summary>
	/// All objects loaded from the last level bundle finalized; if several bundles finish, each one
	/// overwrites this array, so name lookups search only the last one.
	/// </summary>
	UnityEngine.Object[] loadedLevelBundleAssets = null;
    UnityEngine.Object[] loadedSkinBundleAssets = null;

    List<string> selectKeys; // these are the keys passed in through Download()

    // request for graphic or sequence are all done,
    // release FileManagerTransaction and its usage in memory.
    // only store memory that will be referenced by function calls
    public void FinalizeDownload()
    {
		// Only requests whose callbacks already ran are in the finished dictionaries, and each is
		// converted and disposed once. Audio is read as an MPEG clip that is neither 3D nor
		// streamed.
		foreach (var pair in finishedAudioTransactions)
		{
			var ac = pair.Value.www_downloadFile.GetAudioClip(false, false, AudioType.MPEG);
			downloadedAudio.Add(pair.Key, ac);
			
			pair.Value.Dispose();
		}
		
		foreach (var pair in finishedSequenceTransactions)
		{
			var bytes = pair.Value.www_downloadFile.bytes;
			downloadedSequence.Add(pair.Key, bytes);
			
			pair.Value.Dispose();
		}
		
		foreach (var pair in finishedGraphicTransactions)
		{
			// The non-readable texture is taken, so its pixels cannot be read back on the CPU.
			var tt = pair.Value.www_downloadFile.textureNonReadable;
			downloadedGraphic.Add(pair.Key, tt);

			pair.Value.Dispose();
		}

		foreach (var pair in finishedLevelBundleTransactions)
		{
			var ab = pair.Value.www_downloadFile.assetBundle;
			// When the file did not load as a bundle, the request is disposed and skipped, and no
			// entry is stored for that key.
			if (ab == null) { pair.Value.Dispose(); continue; }
            // Every object is loaded up front so the Get methods can search the array by name.
            loadedLevelBundleAssets = ab.LoadAllAssets();

            downloadedLevelBundle.Add(pair.Key, ab);

			pair.Value.Dispose();
		}
        
        foreach (var pair in finishedSkinBundleTransactions)
        {
            var ab = pair.Value.www_downloadFile.assetBundle;
            if (ab == null) { pair.Value.Dispose(); continue; }
            loadedSkinBundleAssets = ab.LoadAllAssets();

            downloadedSkinBundle.Add(pair.Key, ab);

            pair.Value.Dispose();
        }

        // Clearing drops the references to the disposed requests and turns a second call into a
        // no-op.
        finishedSequenceTransactions.Clear();
        finishedGraphicTransactions.Clear();
        finishedAudioTransactions.Clear();
        finishedLevelBundleTransactions.Clear();
        finishedSkinBundleTransactions.Clear();
    }
    
    /// <summary>
    /// Linear search by object name: returns the first match, or null when no bundle is loaded or
    /// no name matches.
    /// </summary>
    private UnityEngine.Object TryGetLevelBundleAsset(string assetName)
    {
        if (loadedLevelBundleAssets == null)
        {
            return null;
        }
        else
        {
            foreach (var a in loadedLevelBundleAssets)
            {
                if (a.name == assetName)
                {
                    return a;
                }
            }
        }

        return null;
    }

    private UnityEngine.Object TryGetSkinBundleAsset(string assetName)
    {
        if (loadedSkinBundleAssets == null)
        {
            return null;
        }
        else
        {
            foreach (var a in loadedSkinBundleAssets)
            {
                if (a.name == assetName)
                {
                    return a;
                }
            }
        }

        return null;
    }

    public Texture2D GetDownloadedGraphic(string type)
	{
        // Lookup order is skin bundle, then level bundle, then loose files. If either bundle is
        // loaded but lacks the asset, null is returned without checking the loose graphics. For
        // example, a loaded skin bundle without the asset and no level bundle gives null even if
        // downloadedGraphic holds the key. A match that is not a Texture2D also yields null
        // through the cast.
        bool skin_bundle_loaded = false;
        bool bundle_loaded = false;

        if (loadedSkinBundleAssets != null)
        {
            var tt = TryGetSkinBundleAsset(LevelBundle.GetGraphicAssetName(type));
            if (tt != null)
            {
                return tt as Texture2D;
            }

            skin_bundle_loaded = true;
        }

        if (loadedLevelBundleAssets != null)
        {
            var tt = TryGetLevelBundleAsset(LevelBundle.GetGraphicAssetName(type));
            if (tt != null)
            {
                return tt as Texture2D;
            }

            bundle_loaded = true;
        }
        
        if (skin_bundle_loaded || bundle_loaded)
        {
            return null;
        }

		// Loose graphics are stored under product attribute keys, so the key GameModeKeys returns
		// for this type must equal the attribute key used when the file was requested.
		var key = GameModeKeys.GetGraphicFileKey(type);
		Texture2D bytes = null;
		if (downloadedGraphic.TryGetValue(key, out bytes))
		{
			return bytes;
		}
		else
		{
			return null;
		}
	}
	
	public byte[] GetDownloadedSequence(Lane mode, Difficulty difficulty)
	{
		// Once a level bundle is loaded it is the only source: a missing asset, or one that is not
		// a TextAsset, returns null without consulting loose sequences.
		if (loadedLevelBundleAssets != null)
		{
			var ts = TryGetLevelBundleAsset(LevelBundle.GetSequenceAssetName(mode, difficulty)) as TextAsset;
			if (ts != null)
			{
				return ts.bytes;
			}
			else
			{
				return null;
			}
		}
		
		var key = GameModeKeys.GetSequenceFileKey(mode, difficulty);
		byte[] bytes = null;
		if (downloadedSequence.TryGetValue(key, out bytes))
		{
			return bytes;
		}
		else
		{
			return null;
		}
	}
	
	public AudioClip GetDownloadedAudio(string type)
	{
		// Same rule as for sequences: a loaded level bundle is the only source, and a missing
		// asset or one that is not an AudioClip returns null.
		if (loadedLevelBundleAssets != null)
		{
			var ac = TryGetLevelBundleAsset(LevelBundle.GetAudioAssetName(type)) as AudioClip;
			if (ac != null)
			{
				return ac;
			}
			else
			{
				return null;
			}
		}
		
		var key = GameModeKeys.GetAudioFileKey(type);
		AudioClip audio = null;
		if (downloadedAudio.TryGetValue(key, out audio))
		{
			return audio;
		}
		else
		{
			return null;
		}
	}
	
	public AssetBundle GetDownloadedLevelBundle(string type)
	{
		// Returns the bundle stored under the level bundle key GameModeKeys gives for the type, or
		// null if no bundle was finalized under it.
		var key = GameModeKeys.GetLevelBundleFileKey(type);
		AssetBundle audio = null;
		if (downloadedLevelBundle.TryGetValue(key, out audio))
		{
			return audio;
		}
		else
		{
			return null;
		}
	}
    
    public AssetBundle GetDownloadedSkinBundle(string type)
    {
        // Skin bundle attributes use the same level bundle key prefix, so the same key function
        // finds them in the skin dictionary.
        var key = GameModeKeys.GetLevelBundleFileKey(type);
        AssetBundle audio = null;
        if (downloadedSkinBundle.TryGetValue(key, out audio))
        {
            return audio;
        }
        else
        {
            return null;
        }
    }
    
	/// <summary>
	/// Set only by the video callbacks; it stays null until a video request returns a value.
	/// </summary>
	public string GetCachedYoutubeVideoId()
	{
		return downloadedYoutubeVideoId;
	}
	
	public string GetCachedYoutubeVideoAbsoluteUri()
	{
		return downloadedYoutubeVideoAbsoluteUri;
	}
	
	public YoutubeQualityPreset GetCachedYoutubeVideoQuality()
	{
		return youtubeQuality;
	}
	
	public void GetDownloadProgress(out string downloadString, out float percent)
	{
		// Builds one line per loose-file category. A category whose done count equals its count
		// reads Done only if it had at least one file and no failures, so a category with zero
		// files reads Fail. Example: 2 of 3 graphics done and the third at 50% gives "Graphics 2/3
		// 85%", from (2 + 0.1 + 0.45) / 3.
		downloadString = string.Empty;
		
		// Aborted overrides everything else and reports zero percent.
		if (IsAborted)
		{
			downloadString = "Aborted";
			percent = 0.0f;
			return;
		}		

		if (sequenceDoneCount == sequenceCount)
		{
			downloadString += (sequenceDoneCount > 0 && sequenceFailCount == 0) ? "Sequences Done\n" : "Sequences Fail\n";
		}
		else
		{
			downloadString += "Sequences " + sequenceDoneCount + "/" + sequenceCount + " " + SequencesProgress().ToString("0%") + "\n";
		}

		if (graphicDoneCount == graphicCount)
		{
			downloadString += (graphicDoneCount > 0 && graphicFailCount == 0) ? "Graphics Done\n" : "Graphics Fail\n";
		}
		else
		{
			downloadString += "Graphics " + graphicDoneCount + "/" + graphicCount + " " + GraphicsProgress().ToString("0%") + " \n";
		}

		if (audioDoneCount == audioCount)
		{
			downloadString += (audioDoneCount > 0 && audioFailCount == 0) ? "Audios Done\n" : "Audios Fail\n";
		}
		else
		{
			downloadString += "Audios " + audioDoneCount + "/" + audioCount + " " + AudiosProgress().ToString("0%") + "\n";
		}

		// The percentage includes the video and bundle parts through TotalProgress, which the text
		// lines do not show.
		percent = TotalProgress();
	}

	/// <summary>
	/// Starts the requests on the first tick. On later ticks it checks whether everything has
	/// reported back: no video job or flag pending, every pending dictionary empty and no guardian
	/// request outstanding.
	/// </summary>
	internal void Update()
	{
		if (!IsStarted){
			Start();
		}
		
		// Completion is detected from empty dictionaries rather than counters, because each
		// callback removes its own entry. When Start has already set IsDone, for a missing
		// product, this check is skipped.
		if (IsStarted && !IsDone && youtubeVideoJob == null && !downloadingYoutube && !requestingYoutubeUrl && 
			sequenceTransactions.Count == 0 && graphicTransactions.Count == 0 && audioTransactions.Count == 0 && 
			levelbundleTransactions.Count == 0 && skinbundleTransactions.Count == 0 && guardianbundleDownloadingCount == 0)
		{
			// Success needs zero failures in every category, no video failure, and a non-empty URI
			// when a video is used. For example, all files fine but the stream request returned an
			// empty URL still makes IsFail true.
			IsSuccess = (!downloadYoutubeFail && sequenceFailCount == 0 && graphicFailCount == 0 && audioFailCount == 0 && levelbundleFailCount == 0 && 
                (!useYoutubeVideo || (useYoutubeVideo && !string.IsNullOrEmpty(downloadedYoutubeVideoAbsoluteUri))) &&
                skinbundleFailCount == 0 &&
                guardianbundleFailCount == 0
                );
			IsFail = !IsSuccess;
			IsDone = true;
			
			if (IsFail)
			{
				ErrorMessage = "Some file did not finish download";
			}
		}
	}

	void Start()
	{
		// Runs once: IsStarted is set first, so Update never calls it again, even when the product
		// lookup below fails.
		IsStarted = true;
		
		var product = ProductsTable.Instance.GetProduct(ProductId);
		var skin_product = ProductsTable.Instance.GetProduct(SkinProductId);
		if (product == null)
		{
			IsFail = true;
			IsDone = true;
			ErrorMessage = "Can't find product " + ProductId;
			return;
		}

		// check if product is updated since last time
		var cachedAssetLocation = Path.Combine(ClientSettings.CacheAssetsLocation, ProductId);
		// Each product has its own cache folder under the client cache location; the skin folder
		// is null when there is no skin id.
		var cachedSkinAssetLocation = string.IsNullOrEmpty(SkinProductId) ? null : Path.Combine(ClientSettings.CacheAssetsLocation, SkinProductId);
		
		// The manifest key depends on whether the active server data is legacy; the cached value
		// is compared with the product's attribute under that same key.
		var lastUpdateTime_key = ThapsterServers.Active.Database.isLegacyData ? "LastPublishUpdate" : "LastAssetUpdate";
		var lastUpdateTime = DownloadManifest.Read(cachedAssetLocation, lastUpdateTime_key);
		
		var lastUpdateTime_asset = product.GetAttribute(lastUpdateTime_key);
		// If the cached manifest has no string under the key, or its value differs from the
		// product's, the product's cache folder is deleted and a new manifest written before any
		// request is created, so the requests below cannot be served from stale files. The skin
		// folder is not checked.
		if (lastUpdateTime == null || lastUpdateTime.GetType() != typeof(string) || (string)lastUpdateTime != lastUpdateTime_asset)
		{
			Meldania.Engine.FileIOHelper.DeleteDirectory(cachedAssetLocation);
			
			DownloadManifest.Write(cachedAssetLocation, new KeyValuePair<string, string>[] {new KeyValuePair<string, string>(lastUpdateTime_key, lastUpdateTime_asset), new KeyValuePair<string, string>("LocalTimeStamp", DateTimeLib.LocalDateTimeString), new KeyValuePair<string, string>("ProductType", ProductsTable.Instance.GetProductType(ProductId))});
		}

		// check if level bundle is downloaded
		foreach (var pair in product.Attributes)
		{
			// Level bundles are requested first because levelbundleCount then decides whether
			// loose audio, sequences and graphics are needed.
			if (selectKeys != null && !selectKeys.Contains(pair.Key)) continue;
			
			TryDownloadLevelBundle(product, cachedAssetLocation, pair.Key, pair.Value);
		}
        
        if (skin_product != null)
        {
            foreach (var pair in skin_product.Attributes)
            {
                if (selectKeys != null && !selectKeys.Contains(pair.Key)) continue;

                TryDownloadSkinBundle(skin_product, cachedSkinAssetLocation, pair.Key, pair.Value);
            }
        }

        // The guardianbundleCount check keeps guardian requests from being issued twice by this
        // transaction.
        if (GuardianIds != null && GuardianIds.Length > 0 && guardianbundleCount == 0)
        {
            foreach (var guardianId in GuardianIds)
            {
                TryDownloadGuardianBundle(guardianId);
            }
        }

        // download files if level bundle not downloaded
        if (levelbundleCount == 0)
        {
            // Audio and sequences are fetched as loose files only when no level bundle attribute
            // matched, since a bundle otherwise serves them through the Get methods.
            foreach (var pair in product.Attributes)
            {
                if (selectKeys != null && !selectKeys.Contains(pair.Key)) continue;
			
			    TryDownloadAudio(product, cachedAssetLocation, pair.Key, pair.Value);
			    TryDownloadSequence(product, cachedAssetLocation, pair.Key, pair.Value);
            }
		}
        
        // Graphics come from the skin product when it exists and has no skin bundle. In every
        // other case they come from the main product, and only if it has no level bundle.
        if (skin_product != null && skinbundleCount == 0)
        {
            foreach (var pair in skin_product.Attributes)
            {
                if (selectKeys != null && !selectKeys.Contains(pair.Key)) continue;

                TryDownloadGraphic(skin_product, cachedSkinAssetLocation, pair.Key, pair.Value);
            }
        }
        else if (levelbundleCount == 0)
        {
            foreach (var pair in product.Attributes)
            {
                if (selectKeys != null && !selectKeys.Contains(pair.Key)) continue;

                TryDownloadGraphic(product, cachedAssetLocation, pair.Key, pair.Value);
            }
        }
		
		// The video is considered when there is no key filter or the filter names this attribute;
		// an empty id means no video.
		if (selectKeys == null || selectKeys.Contains("BackgroundVideoYoutubeId"))
		{
			string bgYoutubeVideo = ProductsTable.Instance.GetBackgroundYouTubeVideoId(ProductId);
			if (!string.IsNullOrEmpty(bgYoutubeVideo))
			{
				useYoutubeVideo = true;
				youtubeQuality = YoutubeQualityPreset.Get(Options.PreferredYoutubeQuality);
				// Streaming only asks for a URL; otherwise the video is cached locally and the
				// cache path is turned into an absolute URI. Either way, the matching flag holds
				// Update back until the callback runs.
				if (ApplicationHelper.ShouldUseVideoStreaming)
				{
					requestingYoutubeUrl = true;
					// A null or empty URL still clears the flag; Update then fails the transaction
					// through the non-empty URI rule.
					Meldania.Extra.Youtube.RequestVideoAsync(bgYoutubeVideo, youtubeQuality, (url) => {
						requestingYoutubeUrl = false;
						downloadedYoutubeVideoAbsoluteUri = url;
						downloadedYoutubeVideoId = bgYoutubeVideo;
					}, false);
				}
				else
				{
					downloadingYoutube = true;
					Meldania.Extra.Youtube.CacheVideo(bgYoutubeVideo, youtubeQuality, (cachePath) => {
						// If the flag was already cleared, the result is ignored. A null or empty
						// path, or a URI that is already set, marks the video as failed.
						if (downloadingYoutube)
						{
							if (string.IsNullOrEmpty(downloadedYoutubeVideoAbsoluteUri) && !string.IsNullOrEmpty(cachePath))
							{
								downloadedYoutubeVideoAbsoluteUri = Meldania.Engine.Cache.MeldaniaCache.GetAbsoluteCacheUri(cachePath);
								downloadedYoutubeVideoId = bgYoutubeVideo;
							}
							else
							{
								downloadYoutubeFail = true;
							}
						}
						downloadingYoutube = false;
						youtubeVideoJob = null;
					}, (iojob) => {
						// Receives the IO job so its progress can be read and Abort can cancel it.
						youtubeVideoJob = iojob;
					}, false);
				}
			}
		}
	}

	public void Abort()
	{
		// Does nothing once the transaction is done. Otherwise it aborts every pending request and
		// the video job, then marks the transaction aborted, done and failed. Completion callbacks
		// that arrive later return early on IsAborted, so the counters stop changing. Guardian
		// requests are not cancelled here, but their callbacks also return early.
		if (IsDone) return;
		
		foreach (var pair in sequenceTransactions)
		{
			pair.Value.Abort();
		}
		
		foreach (var pair in graphicTransactions)
		{
			pair.Value.Abort();
		}
		
		foreach (var pair in audioTransactions)
		{
			pair.Value.Abort();
		}

		foreach (var pair in levelbundleTransactions)
		{
			pair.Value.Abort();
		}
        
        foreach (var pair in skinbundleTransactions)
        {
            pair.Value.Abort();
        }
        
        if (youtubeVideoJob != null)
        {
            youtubeVideoJob.Abort();
        }

		IsAborted = true;
		IsDone = true;
		IsFail = true;
		ErrorMessage = "Aborted";
	}

	public float TotalProgress()
	{
		// With a level bundle, the video and the bundle weigh half each. Otherwise the video is
		// half and the loose files the other half, split 10/45/45 among sequences, graphics and
		// audio. Example: no video job (1), sequences 1, graphics 0.5, audio 0 gives (1 + 0.1 +
		// 0.225 + 0) * 0.5 = 0.6625.
		if (levelbundleCount > 0)
		{
			return (YoutubeVideoProgress() + LevelBundleProgress()) * 0.5f;
		}
		else
        {
            // YouTube videos make up half of the process
            return (
            YoutubeVideoProgress() + 
            SequencesProgress() * 0.1f + 
            GraphicsProgress() * 0.45f +
            AudiosProgress() * 0.45f) * 0.5f;
        }
	}
		
	float SequencesProgress()
	{
		return Progress(sequenceDoneCount, sequenceCount, sequenceTransactions);
	}
	
	float GraphicsProgress()
	{
		return Progress(graphicDoneCount, graphicCount, graphicTransactions);
	}

	float AudiosProgress()
	{
		return Progress(audioDoneCount, audioCount, audioTransactions);
	}
	
	float LevelBundleProgress()
	{
		return Progress(levelbundleDoneCount, levelbundleCount, levelbundleTransactions);
	}
    
    float SkinBundleProgress()
    {
        return Progress(skinbundleDoneCount, skinbundleCount, skinbundleTransactions);
    }
    
    float YoutubeVideoProgress()
    {
        // Returns 1 whenever there is no job: with no video, when streaming, before the job
        // arrives and after caching finishes, since the callback resets it to null.
        if (youtubeVideoJob == null)
        {
            return 1;
        }
        else
        {
            return youtubeVideoJob.Progress;
        }
    }
    
	/// <summary>
	/// Completed files count as 1 each, and each started pending request adds 0.1 plus 0.9 times
	/// its download progress; the sum is divided by the count. Example: count 4, done 1, one
	/// pending at 50% gives (1 + 0.1 + 0.45) / 4 = 0.3875. Zero files returns 0.
	/// </summary>
	float Progress(int doneCount, int count, Dictionary<string, FileManagerTransaction> transactions)
	{
		if (count == 0)
		{
			return 0.0f;
		}
		
		float progress = doneCount;

        // Any exception raised while reading the requests ends the loop, and the partial sum
        // collected so far is used.
        try
        {
		    foreach (var pair in transactions)
		    {
			    if (pair.Value.IsStarted && pair.Value.www_downloadFile != null)
			    {
				    progress += 0.1f;
				    progress += 0.9f * pair.Value.www_downloadFile.progress;
			    }
		    }
        }
        catch (Exception)
        {
            // do nothing
        }
		return progress / count;
	}

	void TryDownloadAudio(DdbItem product, string cacheLocation, string key, string value)
	{
		// Only file_audio_ attributes ending in mp3 are fetched. Size and name come from sibling
		// attributes found by replacing every "file" with "filesize" or "filename", e.g.
		// file_audio_x_mp3 reads filesize_audio_x_mp3. A missing or non-numeric size becomes 0,
		// and a missing name falls back to the attribute value.
		if (key.StartsWith("file_audio_"))
		{
			if (!key.EndsWith("mp3"))
			{
				return;
			}

			var filesizekey = key.Replace("file", "filesize");
			var filesize = product.GetAttribute(filesizekey);
			int filesize_ = 0;
			int.TryParse(filesize, out filesize_);

			var filenamekey = key.Replace("file", "filename");
			var filename = product.GetAttribute(filenamekey);
			if (string.IsNullOrEmpty(filename)) filename = value;

			// The callback ignores results after Dispose or Abort. Otherwise it records success or
			// failure and moves the request from pending to finished for FinalizeDownload.
			var trans = Download.S3Download_Audio(value, filename, null, cacheLocation, filesize_, (t) =>
			{
				if (IsDisposed || IsAborted) return;
				
				if (!t.HasError) {
					audioSuccessCount++;
				}
				else {
					audioFailCount++;
				}

				// Set before the request goes to the finished dictionary, where FinalizeDownload
				// reads its data and disposes it explicitly.
				t.suppressAutoDispose = true;
				
				audioTransactions.Remove(key);
				finishedAudioTransactions.Add(key, t);

				audioDoneCount++;
			});
			
			audioTransactions.Add(key, trans);
			audioCount++;

			// isLoadFromCache is read right after the request is created; one file that is not
			// cached is enough to set the flag for the whole transaction.
			HasFileToDownload |= !trans.isLoadFromCache;
		}
	}

	void TryDownloadGraphic(DdbItem product, string cacheLocation, string key, string value)
	{
		if (key.StartsWith("file_graphic_"))
		{
			// Only graphic attributes ending in hd are requested.
			if (!key.EndsWith("hd"))
			{
				return;
			}
			
			var filesizekey = key.Replace("file", "filesize");
			var filesize = product.GetAttribute(filesizekey);
			int filesize_ = 0;
			int.TryParse(filesize, out filesize_);

			var filenamekey = key.Replace("file", "filename");
			var filename = product.GetAttribute(filenamekey);
			if (string.IsNullOrEmpty(filename)) filename = value;

			var trans = Download.S3Download_Graphics(value, filename, null, cacheLocation, filesize_, (t) =>
			{
				if (IsDisposed || IsAborted) return;
				
				if (!t.HasError) {
					graphicSuccessCount++;
				}
				else {
					graphicFailCount++;
				}

				t.suppressAutoDispose = true;
				
				graphicTransactions.Remove(key);
				finishedGraphicTransactions.Add(key, t);

				graphicDoneCount++;
			});
			
			graphicTransactions.Add(key, trans);
			graphicCount++;

			HasFileToDownload |= !trans.isLoadFromCache;
		}
	}

	void TryDownloadSequence(DdbItem product, string cacheLocation, string key, string value)
	{
		// Every file_sequence_ attribute is requested, with no suffix filter.
		if (key.StartsWith("file_sequence_"))
		{
			var filesizekey = key.Replace("file", "filesize");
			var filesize = product.GetAttribute(filesizekey);
			int filesize_ = 0;
			int.TryParse(filesize, out filesize_);

			var filenamekey = key.Replace("file", "filename");
			var filename = product.GetAttribute(filenamekey);
			if (string.IsNullOrEmpty(filename)) filename = value;

			var trans = Download.S3Download_Sequence(value, filename, null, cacheLocation, filesize_, (t) =>
			{
				if (IsDisposed || IsAborted) return;
				
				if (!t.HasError) {
					sequenceSuccessCount++;
				}
				else {
					sequenceFailCount++;
				}

				t.suppressAutoDispose = true;
				
				sequenceTransactions.Remove(key);
				finishedSequenceTransactions.Add(key, t);

				sequenceDoneCount++;
			});
			
			sequenceTransactions.Add(key, trans);
			sequenceCount++;

			HasFileToDownload |= !trans.isLoadFromCache;
		}
	}

	void TryDownloadLevelBundle(DdbItem product, string cacheLocation, string key, string value)
	{
		// Only bundle attributes whose key ends with GameModeKeys.PlatformSuffix are requested.
		if (key.StartsWith("file_levelbundle_") && key.EndsWith(GameModeKeys.PlatformSuffix))
		{
			var filesizekey = key.Replace("file", "filesize");
			var filesize = product.GetAttribute(filesizekey);
			int filesize_ = 0;
			int.TryParse(filesize, out filesize_);

			var filenamekey = key.Replace("file", "filename");
			var filename = product.GetAttribute(filenamekey);
			if (string.IsNullOrEmpty(filename)) filename = value;

			var trans = Download.S3Download_LevelBundle(value, filename, null, cacheLocation, filesize_, (t) =>
			{
				if (IsDisposed || IsAborted) return;
				
				if (!t.HasError) {
					levelbundleSuccessCount++;
				}
				else {
					levelbundleFailCount++;
				}

				t.suppressAutoDispose = true;
				
				levelbundleTransactions.Remove(key);
				finishedLevelBundleTransactions.Add(key, t);

				levelbundleDoneCount++;
			});
			
			levelbundleTransactions.Add(key, trans);
			levelbundleCount++;

			HasFileToDownload |= !trans.isLoadFromCache;
		}
	}
    
    /// <summary>
    /// Same key rule and request call as TryDownloadLevelBundle, but results go to the skin
    /// counters and dictionaries and use the skin product's cache folder.
    /// </summary>
    void TryDownloadSkinBundle(DdbItem product, string cacheLocation, string key, string value)
    {
        // skins use the same type of bundle as levels
        if (key.StartsWith("file_levelbundle_") && key.EndsWith(GameModeKeys.PlatformSuffix))
        {
            var filesizekey = key.Replace("file", "filesize");
            var filesize = product.GetAttribute(filesizekey);
            int filesize_ = 0;
            int.TryParse(filesize, out filesize_);

            var filenamekey = key.Replace("file", "filename");
            var filename = product.GetAttribute(filenamekey);
            if (string.IsNullOrEmpty(filename)) filename = value;

            var trans = Download.S3Download_LevelBundle(value, filename, null, cacheLocation, filesize_, (t) =>
            {
                if (IsDisposed || IsAborted) return;

                if (!t.HasError)
                {
                    skinbundleSuccessCount++;
                }
                else
                {
                    skinbundleFailCount++;
                }

                t.suppressAutoDispose = true;

                skinbundleTransactions.Remove(key);
                finishedSkinBundleTransactions.Add(key, t);

                skinbundleDoneCount++;
            });

            skinbundleTransactions.Add(key, trans);
            skinbundleCount++;

            HasFileToDownload |= !trans.isLoadFromCache;
        }
    }

    void TryDownloadGuardianBundle(string guardianId)
    {
        // Both counts rise before the request is made, so Update keeps waiting until the callback
        // runs; a null result counts as a failure.
        guardianbundleDownloadingCount++;
        guardianbundleCount++;

        GuardianAssetHelper.GetGuardianAssetBundle(guardianId, (result) =>
        {
            // After Dispose or Abort the callback returns without decrementing, so the downloading
            // count stays raised; both of those already set IsDone, so Update no longer checks it.
            if (this.IsDisposed || this.IsAborted)
            {
                return;
            }

            guardianbundleDoneCount++;
            guardianbundleDownloadingCount--;

            if (result != null)
            {
                guardianbundleSuccessCount++;
            }
            else
            {
                guardianbundleFailCount++;
            }
        });
    }

    public void Dispose ()
    {
        // Marks the transaction done and disposed first, so later callbacks return early, then
        // aborts every pending and finished request and releases the finalized assets.
        IsDone = true;
        IsDisposed = true;

        DisposeTransactions(ref sequenceTransactions);
        DisposeTransactions(ref graphicTransactions);
        DisposeTransactions(ref audioTransactions);
        DisposeTransactions(ref levelbundleTransactions);
        DisposeTransactions(ref skinbundleTransactions);

        // Finished requests that FinalizeDownload never processed are aborted here as well.
        DisposeTransactions(ref finishedSequenceTransactions);
        DisposeTransactions(ref finishedGraphicTransactions);
        DisposeTransactions(ref finishedAudioTransactions);
        DisposeTransactions(ref finishedLevelBundleTransactions);
        DisposeTransactions(ref finishedSkinBundleTransactions);
        
        if (downloadedSequence != null)
        {
            downloadedSequence.Clear();
            downloadedSequence = null;
        }
        
        if (downloadedGraphic != null)
        {
            foreach (var pair in downloadedGraphic)
            {
                GameObject.Destroy(pair.Value);
            }
            downloadedGraphic.Clear();
            downloadedGraphic = null;
        }
        
        if (downloadedAudio != null)
        {
            foreach (var pair in downloadedAudio)
            {
                GameObject.Destroy(pair.Value);
            }
            downloadedAudio.Clear();
            downloadedAudio = null;
        }
        
        if (downloadedLevelBundle != null)
        {
            foreach (var pair in downloadedLevelBundle)
            {
                // Unload(true) also destroys objects loaded from the bundle, including any the Get
                // methods returned.
                pair.Value.Unload(true);
            }
            downloadedLevelBundle.Clear();
            downloadedLevelBundle = null;
        }

        if (downloadedSkinBundle != null)
        {
            foreach (var pair in downloadedSkinBundle)
            {
                pair.Value.Unload(true);
            }
            downloadedSkinBundle.Clear();
            downloadedSkinBundle = null;
        }
    }

    /// <summary>
    /// Takes the field by ref so it can be set to null; a second Dispose finds null and skips it.
    /// </summary>
    void DisposeTransactions(ref Dictionary<string, FileManagerTransaction> transactions)
    {
        if (transactions != null)
        {
            foreach (var pair in transactions)
            {
                pair.Value.Abort();
            }
            transactions.Clear();
            transactions = null;
        }
    }
}
