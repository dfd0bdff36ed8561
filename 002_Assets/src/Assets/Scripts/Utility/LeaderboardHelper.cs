/*
 * Builds and parses the string keys that identify a leaderboard by product, lane, difficulty, play
 * mode and region pool.
 */
using System;
using UnityEngine;

public static class LeaderboardHelper
{
    /// <summary>
    /// The layout is [pool:][TM_]product_mode_difficulty, with the difficulty written as its enum
    /// name; the pool prefix is added only when the active region has a pool id.
    /// </summary>
    public static string Key(string productId, Lane lane, Difficulty difficulty, bool isThapsterMode)
    {
        string key = productId + "_" + GameModeKeys.GetModeString(lane) + "_" + difficulty;
        if (isThapsterMode)
            key = "TM_" + key;

        string poolId = AppRegionMeta.Active.leaderboardPoolId;
        if (!string.IsNullOrEmpty(poolId))
            key = poolId + ":" + key;

        return key;
    }

    /// <summary>
    /// Reverses Key: text before the first ":" becomes the pool id, and the rest splits on "_". A
    /// leading "TM" marks Thapster mode and shifts the fields by one. More than three parts (four
    /// with "TM") returns false with every output reset, including the pool id, so a product id
    /// containing "_" does not parse.
    /// </summary>
    public static bool ParseKey(string key, out GamePlayMode gamePlayMode, out string productId, out Lane lane, out Difficulty difficulty, out string lbPoolId)
    {
        if (string.IsNullOrEmpty(key))
        {
            gamePlayMode = GamePlayMode.None;
            productId = null;
            lane = Lane.None;
            difficulty = Difficulty.None;
            lbPoolId = null;
            return false;
        }

        char[] c_sep = ":".ToCharArray();
        var dual = key.Split(c_sep, 2);
        if (dual.Length == 2)
        {
            lbPoolId = dual[0];
            key = dual[1];
        }
        else
        {
            lbPoolId = null;
        }        

        var items = key.Split('_');

        if (!string.Equals(items[0], "TM"))
        {
            if (items.Length > 3)
            {
                gamePlayMode = GamePlayMode.None;
                productId = null;
                lane = Lane.None;
                difficulty = Difficulty.None;
                lbPoolId = null;
                return false;
            }

            gamePlayMode = GamePlayMode.Standard;
            productId = items[0];
            lane = GameModeKeys.GetMode(items[1]);
            // Difficulty.None is passed as the fallback for difficulty text that does not parse.
            difficulty = EnumParser.Parse<Difficulty>(items[2], Difficulty.None);
            return true;
        }

        if (string.Equals(items[0], "TM"))
        {
            if (items.Length > 4)
            {
                gamePlayMode = GamePlayMode.None;
                productId = null;
                lane = Lane.None;
                difficulty = Difficulty.None;
                lbPoolId = null;
                return false;
            }

            gamePlayMode = GamePlayMode.Thapster;
            productId = items[1];
            lane = GameModeKeys.GetMode(items[2]);
            difficulty = EnumParser.Parse<Difficulty>(items[3], Difficulty.None);
            return true;
        }

        gamePlayMode = GamePlayMode.None;
        productId = null;
        lane = Lane.None;
        difficulty = Difficulty.None;
        lbPoolId = null;
        return false;

    }



}
