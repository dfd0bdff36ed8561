/*
 * Decides whether a song is locked by player level and tells the player about locks and unlocks
 * through message boxes. Lane and difficulty default to the current game's settings when None is
 * passed. A song's star rating for that lane and difficulty is mapped to a required account level
 * by GameVarsTable. ShowDialog uses a static flag so only one lock dialog is open at a time.
 */
using System;
using UnityEngine;

public static class ProductLocker
{
    private static Action ary;

    /// <summary>
    /// Locked only when the level limit applies, VIP is not active, and the song is not owned, not
    /// coming soon and has no sponsor; any one of these exemptions unlocks it.
    /// </summary>
    public static bool IsLockedSong(string pid, Lane lane = Lane.None, Difficulty difficulty = Difficulty.None)
    {
        lane = lane.Equals(Lane.None) ? TheGame.Lane : lane;
        difficulty = difficulty.Equals(Difficulty.None) ? TheGame.Difficulty : difficulty;
        bool isLockedSong = false;

        bool isFree = ProductsTable.Instance.IsValidToPlay(false, pid);
        bool isVIPFree = ProductsTable.Instance.IsValidToPlay(true, pid);
        int songStar = ProductsTable.Instance.GetStars(pid, lane, difficulty);
        bool isLimitedByLv = GameVarsTable.Instance.IsSongLevelLock(AccountPortal.CurrentAccountLevel, songStar, lane, difficulty);

        //VIP will unlock all songs
        if (isLimitedByLv && !VIPManagerInstance.Instance.IsActive())
            isLockedSong = true;

        //locked by songs that are not possible owned by player
        bool isPurchased = InventoryTable.Instance.HasProduct(pid);
        bool isComingSoon = ProductsTable.Instance.IsComingSoon(pid) == true;
        bool isSponsored = !string.IsNullOrEmpty(AppRegionMeta.Active.GetSponsor(pid).SponsorName);

        return isLockedSong && !isPurchased && !isComingSoon && !isSponsored;
    }

    public static int GetMinimumLevel(string productId)
    {
        return GetMinimumLevel(productId, Lane.None, Difficulty.None);
    }

    /// <summary>
    /// Stars for the given lane and difficulty are converted to the account level they require.
    /// </summary>
    public static int GetMinimumLevel(string productId, Lane lane, Difficulty difficulty)
    {
        lane = lane.Equals(Lane.None) ? TheGame.Lane : lane;
        difficulty = difficulty.Equals(Difficulty.None) ? TheGame.Difficulty : difficulty;

        int songStar = ProductsTable.Instance.GetStars(productId, lane, difficulty);
        int minimumLevel = GameVarsTable.Instance.SongRequireLevel(songStar, lane, difficulty);

        return minimumLevel;
    }

    private static bool isShowingPopup = false;

    public static void ShowDialog(string pid, Lane lane = Lane.None, Difficulty difficulty = Difficulty.None)
    {
        // The flag is cleared only by the dialog's OK callback, so calls made while a dialog is
        // open are ignored.
        if (isShowingPopup) {
            return;
        }

        lane = lane.Equals(Lane.None) ? TheGame.Lane : lane;
        difficulty = difficulty.Equals(Difficulty.None) ? TheGame.Difficulty : difficulty;

        isShowingPopup = true;

        // Each localized string falls back to built-in English text when it is null.
        string title = Locale.Strings.locked_song_dialog_title ?? "This song is locked";
        string desc = Locale.Strings.locked_song_dialog_descrition ?? "[43C6DB]XXXXX [FFFFFF]is locked. [F5E976]YYYYY Stars [FFFFFF]song require [F5E976]Lv. ZZZZZ[FFFFFF] to unlock.\nLet's play another song to level up.";
        string ok = Locale.Strings.ok ?? "Ok";

        //calculation
        int minLevel = GetMinimumLevel(pid, lane, difficulty);
        int starLevel = ProductsTable.Instance.GetStars(pid, lane, difficulty);

        // XXXXX becomes the song's display name, YYYYY its star count and ZZZZZ the required
        // level.
        desc = desc.Replace("XXXXX", ProductsTable.Instance.GetDisplayName(pid)).
                    Replace("YYYYY", starLevel.ToString()).Replace("ZZZZZ", minLevel.ToString());

        MsgBox.OneOption(title, desc, ok, delegate () {
                isShowingPopup = false;
            }
        );
    }

    /// <summary>
    /// Reports at most one unlock after a level-up, for the highest newly reached level that some
    /// star rating requires.
    /// </summary>
    public static void CheckUnlockedByLevelUp(int beforeLevel, int afterLevel, Lane lane, Difficulty difficulty)
    {
        int levelToStudy = 10;
        System.Collections.Generic.List<int> unlockDiffLevelTables = new System.Collections.Generic.List<int>();
        // Index is the star rating from 0 to 9 and the value is the level it requires.
        for (int i = 0; i < levelToStudy; i++)
        {
            int difficultyIdxInLevel = GameVarsTable.Instance.SongRequireLevel(i, lane, difficulty);
            unlockDiffLevelTables.Add(difficultyIdxInLevel);
        }

        // Walks down from afterLevel to beforeLevel + 1, e.g. from 6 to 5 when leveling from 4 to
        // 6; if the table is [0,0,1,3,5,6,...], level 6 matches first and is reported as 5 stars.
        for (int i = afterLevel; i > beforeLevel; i--)
        {
            if (unlockDiffLevelTables.Contains(i))
            {
                Debug.Log("--lock lv "+i);

                string title = Locale.Strings.unlock_song_dialog_title ?? "Songs Unlocked";
                string desc = Locale.Strings.unlock_song_dialog_description
                    ?? "[F5E976]Level Up!\n[FFFFFF]You can now play [F5E976]" + unlockDiffLevelTables.IndexOf(i) + " stars [FFFFFF]song!!";

                // IndexOf gives the first star rating that requires this level. The placeholder
                // replace applies to localized text, while the fallback already has the number
                // built in.
                MsgBox.OneOption(title, desc.Replace("XXXXX", unlockDiffLevelTables.IndexOf(i).ToString()), Locale.Strings.ok ?? "Ok", null, false, "check");
                break;//one message only for now
            }
        }
    }
}
