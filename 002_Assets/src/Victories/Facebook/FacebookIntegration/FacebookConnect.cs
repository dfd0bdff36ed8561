using System.Linq;
using Facebook.Unity;

// Whether the signed-in player also let the game publish (the friends leaderboard needs it).
public static class FacebookConnect
{
    public const string PublishPermission = "publish_actions";

    public static bool IsConnectedAndPublishable
    {
        get { return FacebookConnect2.IsConnected && AccessToken.CurrentAccessToken.Permissions.Contains(PublishPermission); }
    }

    public static bool IsConnectedButNotPublishable
    {
        get { return FacebookConnect2.IsConnected && !AccessToken.CurrentAccessToken.Permissions.Contains(PublishPermission); }
    }
}
