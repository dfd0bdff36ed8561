/*
 * Runs a keyword search against a remote service through UnityIO and hands the results back as a
 * SongVotingSearchResult. Search allows only one request at a time by way of a static job field.
 * It keeps the last keyword and its last successful result, so a repeat search for that keyword is
 * answered from memory with no request. The load callback parses the JSON body into
 * YoutubeSearchResult, copies its items, disposes the job and clears the shared field. The
 * serializable structs mirror the layout of the JSON items for JsonUtility.
 */
using System;
using UnityEngine;

public static class SongVotingSearch
{
    /// <summary>
    /// Set when a load starts and cleared in its callback; IsSearching reads it so only one search
    /// runs at a time.
    /// </summary>
    static UnityIOJob currentTransaction;

    public static bool IsSearching { get { return currentTransaction != null; } }
    /// <summary>
    /// The last keyword and the result saved for it; the saved result is dropped whenever a
    /// different keyword arrives.
    /// </summary>
    static string lastKeyword;
    static SongVotingSearchResult? lastKeywordCachedResult;

    public static SongVotingSearchJob Search(string keyword, Action<SongVotingSearchResult> resultCallback)
    {
        // A busy state or an empty keyword reports a default result at once and returns no job.
        if (IsSearching || string.IsNullOrEmpty(keyword)) { resultCallback(new SongVotingSearchResult()); return null; }

        if (!keyword.Equals(lastKeyword))
        {
            lastKeyword = keyword;
            lastKeywordCachedResult = null;
        }

        // Example: searching "piano" twice answers the second call from memory with no request.
        // "piano", "drums", "piano" sends three requests, because "drums" cleared the saved
        // result.
        if (lastKeywordCachedResult != null)
        {
            resultCallback(lastKeywordCachedResult.Value);
            return null;
        }

        SongVotingSearchJob newJob = new SongVotingSearchJob();
        newJob.callback = resultCallback;

        IOInstruction instruction = new IOInstruction();
        // The keyword is URL-escaped before it is appended to the query.
        instruction.absoluteUri = "http://search-resolver.example/api/search?keyword=" + Uri.EscapeDataString(keyword);
        instruction.Tag = newJob;
        instruction.callback = (t) =>
        {
            SongVotingSearchJob job = t.Instruction.Tag as SongVotingSearchJob;

            // Failed loads and empty bodies report a default result and are not saved, so the same
            // keyword will send a request again.
            if (t.IsDoneSuccess)
            {
                var text = (t.Asset as WWW).text;

                if (!string.IsNullOrEmpty(text))
                {
                    YoutubeSearchResult result = JsonUtility.FromJson<YoutubeSearchResult>(text);

                    SongVotingSearchResult searchResult = new SongVotingSearchResult();
                    searchResult.items = result.items;
                    // Only a parsed, non-empty body is kept for reuse.
                    lastKeywordCachedResult = searchResult;

                    job.callback(searchResult);
                }
                else
                {
                    job.callback(new SongVotingSearchResult());
                }
            }
            else
            {
                job.callback(new SongVotingSearchResult());
            }

            // Disposed and cleared only after reporting, so a Search called from inside the
            // callback is refused as busy.
            job.Dispose();
            currentTransaction = null;
        };

        // The IO job is kept both on the search job, for Abort, and in the static busy field.
        newJob.transaction = UnityIO.Load(instruction);

        currentTransaction = newJob.transaction;

        return newJob;
    }
}
/// <summary>
/// ToString prints the video id and the snippet fields one per line, for logging.
/// </summary>
[Serializable]
public struct YoutubeSearchItem
{
    public YoutubeSearchItemId id;
    public YoutubeSearchItemSnippet snippet;

    public override string ToString()
    {
        return "id = " + id.videoId + "\n" +
        "snippet = " + snippet.ToString()
        ;
    }
}
[Serializable]
public struct YoutubeSearchItemSnippet
{
    public string title;
    public string channelTitle;
    public YoutubeSearchItemThumbnails thumbnails;
    public override string ToString()
    {
        return "title = " + title + "\n" +
        "channelTitle = " + channelTitle + "\n" +
        "thumbnail = " + thumbnails.medium.url
        ;
    }
}
/// <summary>
/// Works like SongVotingJob: Abort stops only an unfinished load, and Dispose runs once, aborting
/// and then dropping the load and the callback.
/// </summary>
public class SongVotingSearchJob
{
    internal Action<SongVotingSearchResult> callback;
    internal UnityIOJob transaction;

    public SongVotingSearchJob()
    {
    }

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

    public void Dispose()
    {
        if (IsDisposed) return;
        IsDisposed = true;

        Abort();
        transaction = null;
        callback = null;
    }
}
