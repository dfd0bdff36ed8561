/*
 * Fills one friend's row from a parsed JSON object.
 */
using System;
using System.Collections.Generic;

// A friend's row of a song's friends leaderboard.
public class FriendsLeaderboardLevelData
{
    public string accountId;
    public string facebookId;
    public string name;
    public int bestScore;

    public void Parse(Dictionary<string, object> json)
    {
        object value;
        accountId = json.TryGetValue("accountId", out value) ? value as string : null;
        facebookId = json.TryGetValue("facebookId", out value) ? value as string : null;
        name = json.TryGetValue("name", out value) ? value as string : null;
        // A missing key or a non-string value leaves a text field null. A missing or null
        // bestScore becomes 0; any other value goes through Convert.ToInt32, which throws on text
        // that is not a number.
        bestScore = json.TryGetValue("bestScore", out value) && value != null ? Convert.ToInt32(value) : 0;
    }
}
