using System.Collections.Generic;
using UnityEngine;

// The last row of the friends leaderboard, suggesting to invite more friends to the song.
public class LeaderboardSuggestFriend : MonoBehaviour
{
    public UIDragCamera dragCamera;
    public string productId;
    public Difficulty difficulty;

    // A tap asks friends, chosen in Facebook's request dialog, to play the song (a friend's row challenges that friend).
    public void Call()
    {
        string songName = ProductsTable.Instance.GetDisplayName(productId);
        string artistName = ArtistsTable.Instance.GetArtistName(ProductsTable.Instance.GetArtistId(productId));
        var data = new Dictionary<string, object>() { { "a", AccountPortal.CurrentAccountID }, { "f", AccountPortal.CurrentAccountConnectedFacebookID },
            { "n", AccountPortal.CurrentAccountDisplayName }, { "p", productId }, { "d", difficulty } };
        FacebookConnect2.ShowDialog("apprequests", new Dictionary<string, string>() {
            { "title", Locale.Strings.Leaderboard_inviteMoreFriends },
            { "message", "Let's play \"" + artistName + " - " + songName + "\" on " + GameModeKeys.GetLevelName(difficulty) + " difficulty, can you beat me?" },
            { "data", MiniJSON.Serialize(data) } });
    }
}
