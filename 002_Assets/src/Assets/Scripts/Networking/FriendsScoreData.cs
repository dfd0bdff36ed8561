using System.Collections.Generic;

// A Facebook friend who plays the game, as core/frnd lists them.
public class FriendsScoreData
{
    public string accountId;
    public string facebookId;
    public string name;

    public void Parse(Dictionary<string, object> json)
    {
        object value;
        accountId = json.TryGetValue("accountId", out value) ? value as string : null;
        facebookId = json.TryGetValue("facebookId", out value) ? value as string : null;
        name = json.TryGetValue("name", out value) ? value as string : null;
    }
}
