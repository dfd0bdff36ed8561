/*
 * Declares a leaderboard List entry point taking a forceNoCache flag, and a job type whose Dispose
 * runs once, calling Abort before marking itself disposed.
 */
using System.Collections.Generic;

public static class SongVotingLeaderboard
{
    /// <summary>
    /// Request leaderboard
    /// </summary>
    public static void List(bool forceNoCache)
    {
    }
}
public class SongVotingLeaderboardJob
{
    public SongVotingLeaderboardJob()
    {
    }

    public void Abort()
    {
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

        Abort();
        IsDisposed = true;
    }
}
