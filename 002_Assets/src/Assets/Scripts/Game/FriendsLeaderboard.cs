using System.Collections.Generic;

// The friends' best scores last queried, by leaderboard key.
public static class FriendsLeaderboard
{
    static readonly Dictionary<string, List<FriendsLeaderboardLevelData>> cache = new Dictionary<string, List<FriendsLeaderboardLevelData>>();

    public static void ClearCache()
    {
        cache.Clear();
    }

    // The friends' rows, or null when the key was not queried.
    public static List<FriendsLeaderboardLevelData> GetDataCache(string key)
    {
        List<FriendsLeaderboardLevelData> friends;
        return cache.TryGetValue(key, out friends) ? friends : null;
    }

    internal static void SetDataCache(string key, List<FriendsLeaderboardLevelData> friends)
    {
        cache[key] = friends;
    }
}
