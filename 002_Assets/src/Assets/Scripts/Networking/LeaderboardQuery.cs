/*
 * Both queries build the leaderboard key and go through Call. Call makes a GUID token, builds the
 * URL from the first resolved endpoint, the script, the token and the parameters, and enqueues the
 * request on DatabaseHubWorker. When the answer parses, the success action stores it in
 * GlobalLeaderboard or FriendsLeaderboard before the caller's callback runs. On failure only the
 * callback runs, with the same response object. The queued transaction is returned to the caller.
 */
using System;

// Asks the server for a song's leaderboards (key of LeaderboardHelper) and keeps the answers in
// GlobalLeaderboard and FriendsLeaderboard.
public static class LeaderboardQuery
{
    // The rows around bestScore and the top rows, with the account's rank.
    public static DatabaseHubTransaction QueryLevel_Global(bool isThapsterMode, string accountId, string productId, Lane lane, Difficulty difficulty, int bestScore, Action<LeaderboardQueryResponse> callback)
    {
        string key = LeaderboardHelper.Key(productId, lane, difficulty, isThapsterMode);
        LeaderboardQueryResponse response = new LeaderboardQueryResponse();
        // The parameters start with & because Call already puts ?token= right after the script.
        return Call(ServerScripts.Core_LeaderboardQuery, "&aid=" + accountId + "&key=" + key + "&score=" + bestScore, response, () =>
        {
            GlobalLeaderboard.Fill(key, response);
            callback(response);
        }, () => callback(response));
    }

    // The best scores of the signed-in player's Facebook friends.
    public static DatabaseHubTransaction QueryLevel_Friends(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty, Action<FriendsLeaderboardQueryResponse> callback)
    {
        string key = LeaderboardHelper.Key(productId, lane, difficulty, isThapsterMode);
        FriendsLeaderboardQueryResponse response = new FriendsLeaderboardQueryResponse();
        // The account and Facebook ids are read when the query is made, not when it answers.
        return Call(ServerScripts.Core_FriendsLeaderboardQuery, "&aid=" + AccountPortal.CurrentAccountID + "&fid=" + AccountPortal.CurrentAccountConnectedFacebookID + "&key=" + key, response, () =>
        {
            FriendsLeaderboard.SetDataCache(key, response.friendsLeaderboard);
            callback(response);
        }, () => callback(response));
    }

    static DatabaseHubTransaction Call(string script, string parameters, ResponseBase response, Action onOk, Action onError)
    {
        // Each call gets its own token, which is kept on the response as well as sent in the URL.
        string requestToken = Guid.NewGuid().ToString();
        DatabaseHubTransaction transaction = new DatabaseHubTransaction(ServerSettings.ResolvedServerEndPoint[0] + "/" + script + "?token=" + requestToken + parameters);
        response.transaction = transaction;
        response.requestToken = requestToken;
        response.script = script;
        transaction.callback = (t) =>
        {
            // Both branches end in the caller's callback, so it runs once per answered transaction
            // whether or not parsing succeeds.
            if (response.ParseTransaction(t))
                onOk();
            else
                onError();
        };
        DatabaseHubWorker.Enqueue(transaction);
        return transaction;
    }
}
