/// <summary>
/// Parses a global leaderboard reply: the player's rank and score, a top count, and two DdbTable
/// objects filled from sections of the JSON.
/// </summary>
public class LeaderboardQueryResponse : ResponseBase
{
    public string productId_mode;
    public int? rank;
    public int? score;
    public DdbTable predictTable;
    public DdbTable topsTable;
    public int topCount;

    public LeaderboardQueryResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        productId_mode = ParseStringResult("productId_mode");
        rank = ParseIntResult("rank");
        score = ParseIntResult("score");
        topCount = ParseIntResult("topCount", 0);

        // Rows from the backward and then the forward sections go into one prediction table; the
        // tops table uses its own key schema from GlobalLeaderboard.tops.
        predictTable = new DdbTable(GlobalLeaderboard.prediction.TableName, GlobalLeaderboard.prediction.HashKeyName, GlobalLeaderboard.prediction.RangeKeyName);
        predictTable.AppendResult(json, "leaderboardQueryBackward", false);
        predictTable.AppendResult(json, "leaderboardQueryForward", false);
        
        topsTable = new DdbTable(GlobalLeaderboard.tops.TableName, GlobalLeaderboard.tops.HashKeyName, GlobalLeaderboard.tops.RangeKeyName);
        topsTable.AppendResult(json, "leaderboardQueryTops", false);
    }
}
