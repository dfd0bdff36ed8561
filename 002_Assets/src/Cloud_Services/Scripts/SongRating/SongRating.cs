using System;
using System.Collections.Generic;

/// <summary>
/// Logic interface for the song rating system.
/// 
/// Only one rating submission can be in progress at a time; a rating
/// requested while another one is still going out fails right away.
/// </summary>
public static class SongRating
{
	#region Interface

	/// <summary>
	/// The one rating in flight; it is non-null from enqueue until the end of its hub callback, and
	/// IsRating reads only this.
	/// </summary>
	static DatabaseHubTransaction currentTransaction;
	/// <summary>
	/// Gets a value indicating whether this <see cref="SongRating"/> is rating.
	/// 
	/// Will keep returning true until all responses are either received,
	/// or the operation is aborted.
	/// </summary>
	/// <value><c>true</c> if is rating; otherwise, <c>false</c>.</value>
	public static bool IsRating
	{
		get
		{
			return currentTransaction != null;
		}
	}

	/// <summary>
	/// Requests the rating in the server.
	///
	/// Will return null in case rating is already in progress.
	/// </summary>
	/// <returns>The rating.</returns>
	/// <param name="resultCallback">Result callback.</param>
	public static SongRatingJob RateRequest(
		string accountId, string productId, Lane lane, Difficulty difficulty, SongRatingChoice rating,
		Action<SongRatingResult> resultCallback)
	{
		// A second request while one is outstanding gets default(SongRatingResult) at once, which
		// reports HasError because both flags are false.
		if (IsRating)
		{
			// we cannot rate while it is rating already, so abort and quit
			resultCallback(default(SongRatingResult));
			return null;
		}

		// prepare the response unit, which will hold the job information
		SongRatingJob newJob = new SongRatingJob();
		newJob.callback = resultCallback;

		// submitting the user rating requires a simple Hub request that simply command
		// some information get added to the server's segment
		// - prepare the script that should be run by server			
		//     generate a unique ID for the transaction's own end
		string requestToken = System.Guid.NewGuid().ToString();
		// the name of the song rating script
		string scriptName = ServerScripts.Core_SongRatingRequest;
		// compose the server request string
		var serverRequestString = ServerSettings.ResolvedServerEndPoint[0] + "/" + scriptName

			+ "?token=" + requestToken

			// identifying info about this rating
			+ "&acid=" + accountId
			+ "&pid=" + productId
			+ "&l=" + lane
			+ "&d=" + difficulty
			+ "&r=" + (int)rating;

		// - then queue up the transaction and pass it onto the hub worker
		newJob.transaction = new DatabaseHubTransaction(serverRequestString, true, null);
		// give the job object to transaction's Tag, so to be able to get it back from callback thread
		newJob.transaction.Tag = newJob;

		// the response model will be used to parse the request response later
		SongRatingResponse serverResponse = new SongRatingResponse();
		// The parser keeps the transaction, token and script name that went out in this request.
		serverResponse.transaction = newJob.transaction;
		serverResponse.requestToken = requestToken;
		serverResponse.script = scriptName;

		// Runs when the hub reply arrives. The job is read back from Tag. The caller's callback
		// runs before currentTransaction is cleared, so a RateRequest made from inside that
		// callback still fails as busy.
		newJob.transaction.callback = (DatabaseHubTransaction t) => {
			// because this is basically a callback on a generic Hub request, we need to examine the result 
			SongRatingJob callbackJob = t.Tag as SongRatingJob;
			if (serverResponse.ParseTransaction(t))
			{
				// good - examine the response and prepare result
				SongRatingResult result;
				result = default(SongRatingResult);
				// On a parsed reply exactly one flag is set, so HasError is false; both "just
				// rated" and "already rated" are then cached locally.
				result.justRated = serverResponse.alreadyRated == true ? false : true;
				result.alreadyRated = serverResponse.alreadyRated;

				// fill in the result and pass it onto the callback
				callbackJob.callback(result);

				// cache the rating as well
				SongRatingCacheHelper.CacheRateLocal(accountId, productId, lane, difficulty);
			}
			else
			{
				// give a default struct for error handling
				callbackJob.callback(default(SongRatingResult));
			}

			// job would be done, so invalidize it
			callbackJob.Dispose();

			// clear out the current transaction
			currentTransaction = null;
		};

		// and queue it up
		currentTransaction = newJob.transaction;
		// currentTransaction is assigned before Enqueue, so a callback that fires immediately
		// still finds it and clears it.
		DatabaseHubWorker.Enqueue(currentTransaction);

		return newJob;
	}

	/// <summary>
	/// This is NOT an authoritative source of information in case one has got
	/// stale cache data.
	/// 
	/// For instance, in case there are multiple installed copies of the game,
	/// and one had not fetched the rating submission data segment.
	/// 
	/// If it says it is rated, it most likely is, if not, it is not necessarily the case.
	/// </summary>
	/// <returns><c>true</c>, if already rated was ised, <c>false</c> otherwise.</returns>
	/// <param name="accountId">Account identifier.</param>
	/// <param name="productId">Product identifier.</param>
	/// <param name="lane">Lane.</param>
	/// <param name="difficulty">Difficulty.</param>
	public static bool IsAlreadyRated(
		string accountId, string productId, Lane lane, Difficulty difficulty)
	{
		// Reads only this device's cache, which is filled after successful replies; a false here
		// may just mean the cache is stale.
		return SongRatingCacheHelper.IsAlreadyRated(accountId, productId, lane, difficulty);
	}

	#endregion
}

/// <summary>
/// Stores rated keys of the form productId_lane_difficulty as ASCII JSON under SongRating/Cache.
/// accountId is not part of the key.
/// </summary>
public static class SongRatingCacheHelper
{
	static string CacheRelativePath 
	{
		get
		{
			return CACHE_DIRECTORY + "/Cache";
		}
	}

	const string CACHE_DIRECTORY = "SongRating";

	[System.Serializable]
	private struct SongRatingCache
	{
		public string[] productId_lane_difficulty; 
	}

	/// <summary>
	/// Returns a default struct whose array is null when nothing is cached, so callers must check
	/// for null.
	/// </summary>
	private static SongRatingCache LoadCurrentCache()
	{
		SongRatingCache result = default(SongRatingCache);

		byte[] data;
		if (MeldaniaCache.Peek(CacheRelativePath, out data))
		{
			result = UnityEngine.JsonUtility.FromJson<SongRatingCache>(System.Text.Encoding.ASCII.GetString(data));
		}

		return result;
	}

	public static bool IsAlreadyRated(
		string accountId, string productId, Lane lane, Difficulty difficulty)
	{
		// load the current rating cache
		string cacheData = productId + "_" + lane + "_" + difficulty;
		SongRatingCache currentCache = LoadCurrentCache();

		// and just make a new list from existing data...
		List<string> setData = new List<string>();
		if (currentCache.productId_lane_difficulty != null)
		{
			setData.AddRange(currentCache.productId_lane_difficulty);
		}
		// and then do a linear search on the cache data
		return setData.Contains(cacheData);
	}

	/// <summary>
	/// Read-modify-write of the whole list: ["p1_A_B"] plus key "p2_A_B" stores two entries. A key
	/// already present returns without writing.
	/// </summary>
	public static void CacheRateLocal(
		string accountId, string productId, Lane lane, Difficulty difficulty)
	{
		// load the current rating cache
		string cacheData = productId + "_" + lane + "_" + difficulty;
		SongRatingCache currentCache = LoadCurrentCache();

		// and just make a new list from existing data...
		List<string> setData = new List<string>();
		if (currentCache.productId_lane_difficulty != null)
		{
			setData.AddRange(currentCache.productId_lane_difficulty);
		}
		// ...then ensure the cache data is not already on the list... 
		if (! setData.Contains(cacheData))
		{
			setData.Add(cacheData);
		}
		else
		{
			// as the cache is already held, there is no point doing anything
			// further
			return;
		}
		// and make it the new cache data
		currentCache.productId_lane_difficulty = setData.ToArray();

		// then cache it onto the file system for later use
		string data = UnityEngine.JsonUtility.ToJson(currentCache);
		// Lane and difficulty went into the key through string concatenation, so their text form
		// must stay stable or older entries stop matching.
		byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(data);

		MeldaniaCache.Cache(CacheRelativePath, dataBytes);
	}
}

/// <summary>
/// The server response for a song rating is pretty standard, except
/// the alreadyRated parameter
/// </summary>
public class SongRatingResponse : ResponseBase
{
	// false by default
	public bool alreadyRated = false;

	/// <summary>
	/// Parses special server response value(s) from the generic result.
	/// </summary>
	protected override void CustomParse()
	{
		// the alreadyRated parameter has to be received
		alreadyRated = ParseBooleanResult("alreadyRated", false);
	}
}

/// <summary>
/// A job object that can control a single song rating transaction request
/// operation.
/// </summary>
public class SongRatingJob
{
	/// <summary>
	/// The callback that will be called after result status is known.
	/// </summary>
	internal Action<SongRatingResult> callback;

	/// <summary>
	/// The transaction that is being handled.
	/// </summary>
	internal DatabaseHubTransaction transaction;

	/// <summary>
	/// Tries to abort the enqueued operation. Once the operation's tied transaction
	/// is either finished or aborted - no futher aborts can be performed.
	/// </summary>
	public void Abort()
	{
		// After an abort, transaction is null, so repeated calls do nothing. A transaction that is
		// already done is left alone.
		if (transaction != null && ! transaction.IsDone)
		{
			this.transaction.Abort();
			this.transaction = null;
		}
	}

	public bool IsDisposed
	{
		get;
		private set;
	}

	/// <summary>
	/// Manual disposal of the job object.
	/// </summary>
	public void Dispose()
	{
		// Dispose is idempotent. It aborts any unfinished transaction, then drops the callback so
		// it cannot be invoked through this job again.
		if (IsDisposed)
		{
			return;
		}
		IsDisposed = true;

		this.Abort();
		this.transaction = null;
		this.callback = null;
	}
}

/// <summary>
/// Result from a song rating attempt. The logic is to differentiate:
/// 1. Trouble with server/connection/data
/// 2. Actually doing the rating request AND the first time done for user account
/// 3. Or trying to do the rating request AND having done it before already
/// 
/// Logic for cases 2. and 3. are up to the caller.
/// </summary>
public struct SongRatingResult
{
	// case 2. - rating was successfully updated
	public bool justRated;
	// case 3. - rating was already set for the user
	public bool alreadyRated;

	// case 1. - there was a problem getting the dataframe from server
	public bool HasError
	{
		// default(SongRatingResult), which every failure path returns, reads as an error.
		get
		{
			// rather than checking for error condition, check for the success criteria
			return !justRated && !alreadyRated;
		}
	}
}
