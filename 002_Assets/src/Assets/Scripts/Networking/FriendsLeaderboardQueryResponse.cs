/*
 * Parses a friends leaderboard reply: the product/mode string, plus one
 * FriendsLeaderboardLevelData per entry of the friends array, appended in order.
 */
using System;
using System.Collections.Generic;

public class FriendsLeaderboardQueryResponse : ResponseBase
{
    public string productId_mode;
    public List<FriendsLeaderboardLevelData> friendsLeaderboard = new List<FriendsLeaderboardLevelData>();

    public FriendsLeaderboardQueryResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        productId_mode = ParseStringResult("productId_mode");

        // Any exception stops parsing silently; entries read before it stay in the list and the
        // rest are dropped.
        try
        {
            if (this.json.ContainsKey("friends"))
            {
                List<object> obj = this.json["friends"] as List<object>;

                foreach (object item in obj)
                {
                    FriendsLeaderboardLevelData sd = new FriendsLeaderboardLevelData();
                    sd.Parse(item as Dictionary<string, object>);
                    friendsLeaderboard.Add(sd);
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
