/*
 * Sends a song vote for an account and video id to the server and remembers voted ids in a local
 * cache. VoteRequest first refuses when a request is already in flight or the id is already
 * cached. Otherwise it builds a request URL, queues a DatabaseHubTransaction and keeps it in a
 * shared static field until the transaction's callback runs. That callback parses the reply
 * through SongVotingResponse and reports a SongVotingResult. On success it records the id with
 * SongVotingCacheHelper, then disposes the job and clears the shared field. SongVotingJob lets a
 * caller abort the pending transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class SongVoting
{
    /// <summary>
    /// Set when a request is queued and cleared by its callback; IsVoting reads it so only one vote
    /// request runs at a time.
    /// </summary>
    static DatabaseHubTransaction currentTransaction;

    public static bool IsVoting { get { return currentTransaction != null; } }

    /// <summary>
    /// Both early exits call resultCallback before returning null, so the caller gets its answer at
    /// once and has no job to abort. The busy case reports a default result, whose HasError is
    /// true.
    /// </summary>
    public static SongVotingJob VoteRequest(string accountId, string youtubeId, Action<SongVotingResult> resultCallback)
    {
        if (IsVoting) { resultCallback(new SongVotingResult()); return null; }
        // Only the local cache is consulted here; no request is sent for an id already stored.
        if (IsAlreadyVoted(accountId, youtubeId)) { resultCallback(new SongVotingResult { alreadyVoted = true }); return null; }

        SongVotingJob newJob = new SongVotingJob();
        newJob.callback = resultCallback;

        // A fresh token per request is sent as a query parameter and kept on the response object.
        string requestToken = Guid.NewGuid().ToString();
        string script = ServerScripts.Core_SongVotingRequest;
        // The first entry of ResolvedServerEndPoint is the base of the URL.
        string url =
            ServerSettings.ResolvedServerEndPoint[0] + "/" + script +
            "?token=" + requestToken +
            "&acid=" + accountId +
            "&ytid=" + youtubeId;

        newJob.transaction = new DatabaseHubTransaction(url);
        // The job rides on the transaction's Tag so the callback can reach it from the transaction
        // alone.
        newJob.transaction.Tag = newJob;

        SongVotingResponse response = new SongVotingResponse();
        response.transaction = newJob.transaction;
        response.requestToken = requestToken;
        response.script = script;

        // Reports first, then caches, disposes and clears currentTransaction last, so a
        // VoteRequest made from inside resultCallback is still refused as busy.
        newJob.transaction.callback = (t) =>
        {
            SongVotingJob job = t.Tag as SongVotingJob;
            // ParseTransaction returns false for a failed transport, a bad hash or a server error
            // flag; all of these report a default result.
            if (response.ParseTransaction(t))
            {
                SongVotingResult result = new SongVotingResult();
                // A server answer of alreadyVoted gives alreadyVoted true and justVoted false,
                // otherwise justVoted is true. Either way HasError is false and the id is cached,
                // so the next check stops before the network.
                result.justVoted = !response.alreadyVoted;
                result.alreadyVoted = response.alreadyVoted;
                job.callback(result);

                SongVotingCacheHelper.CacheVoteLocal(accountId, youtubeId);
            }
            else
            {
                job.callback(new SongVotingResult());
            }

            job.Dispose();
            currentTransaction = null;
        };

        currentTransaction = newJob.transaction;
        DatabaseHubWorker.Enqueue(currentTransaction);

        return newJob;
    }

    public static bool IsAlreadyVoted(string accountId, string youtubeId)
    {
        return SongVotingCacheHelper.IsAlreadyVoted(accountId, youtubeId);
    }
}
/// <summary>
/// Stores voted video ids as a JSON array in MeldaniaCache under SongVoting/Cache, ASCII-encoded.
/// accountId is accepted but plays no part, so all accounts on the device share one list.
/// </summary>
public static class SongVotingCacheHelper
{
    const string CACHE_DIRECTORY = "SongVoting";

    static string CacheRelativePath { get { return CACHE_DIRECTORY + "/Cache"; } }

    [Serializable]
    struct SongVotingCache
    {
        public string[] youtubeIds;
    }

    /// <summary>
    /// Returns an empty struct, whose youtubeIds is null, when nothing is cached yet; callers check
    /// for null before copying.
    /// </summary>
    static SongVotingCache LoadCurrentCache()
    {
        SongVotingCache ret = new SongVotingCache();

        byte[] bytes;
        if (MeldaniaCache.Peek(CacheRelativePath, out bytes))
        {
            ret = JsonUtility.FromJson<SongVotingCache>(Encoding.ASCII.GetString(bytes));
        }

        return ret;
    }

    public static bool IsAlreadyVoted(string accountId, string youtubeId)
    {
        string myYoutubeId = youtubeId;
        SongVotingCache vc = LoadCurrentCache();
        List<string> voteList = new List<string>();
        if (vc.youtubeIds != null)
        {
            voteList.AddRange(vc.youtubeIds);
        }

        return voteList.Contains(myYoutubeId);
    }

    /// <summary>
    /// Loads, appends and rewrites the whole list; a duplicate id returns before writing, so the
    /// cache changes only when a new id is added.
    /// </summary>
    public static void CacheVoteLocal(string accountId, string youtubeId)
    {
        string myYoutubeId = youtubeId;
        SongVotingCache vc = LoadCurrentCache();
        List<string> voteList = new List<string>();
        if (vc.youtubeIds != null)
        {
            voteList.AddRange(vc.youtubeIds);
        }
        if (!voteList.Contains(myYoutubeId))
        {
            voteList.Add(myYoutubeId);
        }
        else
        {
            // no need to save.
            return;
        }
        vc.youtubeIds = voteList.ToArray();

        string jsonData = JsonUtility.ToJson(vc);
        byte[] bytes = Encoding.ASCII.GetBytes(jsonData);
        MeldaniaCache.Cache(CacheRelativePath, bytes);
    }
}
/// <summary>
/// alreadyVoted is false when the reply lacks a boolean under that key.
/// </summary>
public class SongVotingResponse : ResponseBase
{
    public bool alreadyVoted;

    public SongVotingResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        alreadyVoted = ParseBooleanResult("alreadyVoted", false);
    }
}
public class SongVotingJob
{
    internal Action<SongVotingResult> callback;
    internal DatabaseHubTransaction transaction;

    public SongVotingJob()
    {
    }

    /// <summary>
    /// Aborts only a transaction that is still running and leaves a finished one in place; Dispose
    /// clears the field in both cases.
    /// </summary>
    public void Abort()
    {
        if (transaction != null)
        {
            if (transaction.IsDone == false)
            {
                transaction.Abort();
                transaction = null;
            }
        }
    }

    /////////////////////////////
    /// Dispose

    public bool IsDisposed
    {
        get;
        private set;
    }

    /// <summary>
    /// Runs once; afterwards callback is null, so the job can no longer report.
    /// </summary>
    public void Dispose()
    {
        if (IsDisposed) return;
        IsDisposed = true;

        Abort();
        transaction = null;
        callback = null;
    }
}
public struct SongVotingResult
{
    public bool justVoted;
    public bool alreadyVoted;

    /// <summary>
    /// True when neither flag is set, which is what the default struct gives for busy, failed or
    /// unparsable requests.
    /// </summary>
    public bool HasError
    {
        get { return !justVoted && !alreadyVoted; }
    }
}
