using System.Collections.Generic;

// The global leaderboards last queried, by leaderboard key: the rows around the player's score (prediction),
// the top rows (tops), and the player's own 0-based rank and score.
public static class GlobalLeaderboard
{
    public static readonly DdbTable prediction = new DdbTable("LeaderboardPrediction", "ProductId_Mode", "Score");
    public static readonly DdbTable tops = new DdbTable("LeaderboardTops", "ProductId_Mode", "Score");
    public static int lastTopCount;

    static readonly Dictionary<string, int[]> players = new Dictionary<string, int[]>();

    public static void ClearCache()
    {
        prediction.Clear();
        tops.Clear();
        players.Clear();
        lastTopCount = 0;
    }

    public static bool TryGetPlayerRankAndScore(string key, out int rank, out int score)
    {
        int[] rankAndScore;
        bool found = players.TryGetValue(key, out rankAndScore);
        rank = found ? rankAndScore[0] : -1;
        score = found ? rankAndScore[1] : 0;
        return found;
    }

    // Takes the rows of a query's answer for the key.
    internal static void Fill(string key, LeaderboardQueryResponse response)
    {
        Fill(prediction, key, response.predictTable);
        Fill(tops, key, response.topsTable);
        players.Remove(key);
        if (response.rank.HasValue && response.score.HasValue)
            players[key] = new[] { response.rank.Value, response.score.Value };
        lastTopCount = response.topCount;
    }

    static void Fill(DdbTable table, string key, DdbTable rows)
    {
        table.RemoveRange(key);
        foreach (DdbItem item in rows.Items)
            table.Replace(item.Clone(table));
    }
}
