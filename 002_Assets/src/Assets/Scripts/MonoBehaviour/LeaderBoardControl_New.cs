/*
 * Drives a leaderboard panel that shows either a global or a friends ranking for the current
 * product and TheGame settings. Setup stores the level, Refresh destroys the old rows and rebuilds
 * them from the GlobalLeaderboard or FriendsLeaderboard caches, and when a cache key has not yet
 * loaded in this panel it calls ReQuery instead. ReQuery shows an updating row, starts a query
 * transaction and calls Refresh again on success. While a transaction is pending,
 * requeryTransaction is non-null and the toggle methods do nothing. Rows are spawned from a prefab
 * under content and tracked in items so Clear can destroy them, while the player's own rank, name
 * and score go into separate header texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardControl_New : MonoBehaviour
{
    /// <summary>
    /// None means no choice has been stored yet; PreferredLeaderboard then picks one from the
    /// connection state.
    /// </summary>
    public enum LeaderboardType
    {
        None,
        Friends,
        Global,
    }

    public GameObject leaderboardItem_prefab;

    public GameObject slice_prefab;

    public Transform content;

    [SerializeField]
    public Toggle globalToggle;

    [SerializeField]
    public Toggle friendToggle;

    public Image globalTab;

    public Image friendTab;

    public Text playerRank;

    public Text playerName;

    public Text playerScore;

    public LeaderboardItemIcon playerIcon;

    /// <summary>
    /// Which list Refresh builds; it is not serialized, so Awake sets it from PreferredLeaderboard
    /// and OnDestroy writes it back.
    /// </summary>
    [NonSerialized]
    public LeaderboardType currentShow;

    /// <summary>
    /// Every row object created by CreateItem, so that Clear can destroy all rows of the previous
    /// build.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();

    private bool isThapsterMode;

    private string productId;

    private Lane mode;

    private Difficulty difficulty;

    /// <summary>
    /// Display name read once in Awake; the global view puts it in the header when the account has
    /// no connected Facebook id.
    /// </summary>
    private string accountName = string.Empty;

    private bool isGlobalQueried;

    private bool isFriendsQueried;

    /// <summary>
    /// Non-null while a leaderboard query is in flight: the toggle methods ignore input while it is
    /// set, OnDestroy aborts it, and the query callback resets it to null.
    /// </summary>
    private DatabaseHubTransaction requeryTransaction;

    /// <summary>
    /// Static, so the last viewed list carries over to the next panel instance.
    /// </summary>
    private static LeaderboardType _preferredLeaderBoard;

    /// <summary>
    /// Set in OnDestroy so that a query callback arriving after destruction returns without
    /// touching the destroyed UI.
    /// </summary>
    private bool destroyed;

    /// <summary>
    /// Keys queried successfully during this panel's life; a key missing here makes Refresh_Global
    /// requery instead of drawing from the cache. Setup does not clear these lists.
    /// </summary>
    private List<string> globalKeys = new List<string>();

    private List<string> friendKeys = new List<string>();

    /// <summary>
    /// With nothing stored, this defaults to Friends when FacebookConnect2 reports a connection and
    /// to Global otherwise; a stored value is returned as it is.
    /// </summary>
    public static LeaderboardType PreferredLeaderboard
    {
        get
        {
            if (_preferredLeaderBoard == LeaderboardType.None)
            {
                if (FacebookConnect2.IsConnected)
                {
                    return LeaderboardType.Friends;
                }
                else
                {
                    return LeaderboardType.Global;
                }
            }
            else
            {
                return _preferredLeaderBoard;
            }
        }
        set
        {
            _preferredLeaderBoard = value;
        }
    }

    public static bool HasPreferredLeaderboard
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Blanks the header texts and clears both caches so that the first Refresh requeries. It then
    /// selects the starting tab, running ForceGlobalToggle once for the preference and again if a
    /// friends choice has to fall back to global.
    /// </summary>
    private void Awake()
    {
        accountName = ClientSettings.GetCurrentAccountDisplayName(true);
        Debug.Log("Player Name : " + accountName);
        playerName.text = string.Empty;
        playerRank.text = string.Empty;
        playerScore.text = string.Empty;

        if (!string.IsNullOrEmpty(AccountPortal.CurrentAccountConnectedFacebookID))
        {
            playerIcon.SetFacebookId(AccountPortal.CurrentAccountConnectedFacebookID);
        }

        GlobalLeaderboard.ClearCache();
        FriendsLeaderboard.ClearCache();

        currentShow = PreferredLeaderboard;

        ForceGlobalToggle(currentShow == LeaderboardType.Global);

        // The friends tab is only offered while connected, and a stored Friends preference without
        // a connection falls back to Global below.
        friendToggle.gameObject.SetActive(FacebookConnect2.IsConnected);
        if (currentShow == LeaderboardType.Friends)
        {
            if (!FacebookConnect2.IsConnected)
            {
                currentShow = LeaderboardType.Global;
                ForceGlobalToggle(true);
            }
            else if (FacebookConnect.IsConnectedButNotPublishable && HasPreferredLeaderboard)
            {
                currentShow = LeaderboardType.Global;
                ForceGlobalToggle(true);
            }
        }
    }

    /// <summary>
    /// Stores the current tab as the preference for the next panel, clears the caches and aborts a
    /// pending query; destroyed is set first so that any late callback returns early.
    /// </summary>
    void OnDestroy()
    {
        ActivityView.Hide();
        destroyed = true;

        PreferredLeaderboard = currentShow;

        GlobalLeaderboard.ClearCache();
        FriendsLeaderboard.ClearCache();

        if (requeryTransaction != null)
        {
            requeryTransaction.Abort();
        }
    }

    private void OnWritePermitted()
    {
        Refresh();
    }

    /// <summary>
    /// Flips between Global and Friends, records the choice as an analytics event and rebuilds the
    /// list. It is ignored while a query is pending, so two transactions never overlap. With
    /// currentShow None nothing flips, but Refresh still clears the rows.
    /// </summary>
    public void Toggle()
    {
        if (requeryTransaction != null)
        {
            return;
        }

        if (currentShow == LeaderboardType.Global)
        {
            currentShow = LeaderboardType.Friends;
            MeldaniaAnalyticsTagManager.TrackEventSongSummary("toggle leaderboard", "friend");
        }
        else if (currentShow == LeaderboardType.Friends)
        {
            currentShow = LeaderboardType.Global;
            MeldaniaAnalyticsTagManager.TrackEventSongSummary("toggle leaderboard", "global");
        }
        Refresh();
    }

    /// <summary>
    /// Stores the level to show and clears both caches and the current rows. It draws nothing, so
    /// Refresh or ReQuery must follow. The refresh and query methods read mode and difficulty from
    /// TheGame rather than from these fields.
    /// </summary>
    public void Setup(bool isThapsterMode, string productId, Lane mode, Difficulty difficulty)
    {
        this.isThapsterMode = isThapsterMode;
        this.productId = productId;
        this.mode = mode;
        this.difficulty = difficulty;
        this.isGlobalQueried = false;
        this.isFriendsQueried = false;
        GlobalLeaderboard.ClearCache();
        FriendsLeaderboard.ClearCache();
        Clear();
    }

    /// <summary>
    /// Destroys the current rows and rebuilds the selected list; with None it only clears.
    /// </summary>
    public void Refresh()
    {
        Clear();

        if (currentShow == LeaderboardType.Global)
        {
            Refresh_Global();
        }
        else if (currentShow == LeaderboardType.Friends)
        {
            Refresh_Friends();
        }
    }

    /// <summary>
    /// Clears the rows, starts a server query for the selected list and returns the transaction, or
    /// null for None. On success onFinish runs before the rebuild, so a key it adds to globalKeys
    /// or friendKeys lets that rebuild draw from the cache instead of querying again.
    /// </summary>
    public DatabaseHubTransaction ReQuery(Action<ResponseBase> onFinish)
    {
        Clear();

        if (currentShow == LeaderboardType.Global)
        {
            return ReQuery_Global(onFinish);
        }
        else if (currentShow == LeaderboardType.Friends)
        {
            return ReQuery_Friends(onFinish);
        }
        return null;
    }

    /// <summary>
    /// One row candidate: an account with its score and its computed rank.
    /// </summary>
    private struct Record
    {
        public int score;
        public int rank;
        public string accountId;
        public string facebookId;
        public string name;
    }

    /// <summary>
    /// Groups the accounts of the fetched items by rank. Each item's range key is parsed as its
    /// score, and a key that fails to parse counts as 0. Rank comes from where that score sits in
    /// the ascending list, and IndexOf takes the first match, so tied items share a rank. If the
    /// player's account is in no item, a record at playerRank and playerScore is added.
    /// </summary>
    private Dictionary<int, List<Record>> CreateRecords(List<DdbItem> items, int playerScore, int playerRank, bool usePlayerRankRef)
    {
        List<int> scores = new List<int>();
        foreach (DdbItem ddbItem in items)
        {
            int rankScore = 0;
            string rangeKey = ddbItem.GetRangeKey();
            int.TryParse(rangeKey, out rankScore);
            scores.Add(rankScore);
        }
        scores.Sort();
        // IndexOf gives -1 when the player's score is not among the items; this index only affects
        // the usePlayerRankRef formula.
        int playerScoreIdx = scores.IndexOf(playerScore);
        bool isPlayerRecordAdded = false;

        Dictionary<int, List<Record>> output = new Dictionary<int, List<Record>>();

        foreach (DdbItem ddbItem in items)
        {
            int rankScore = 0;
            string rangeKey = ddbItem.GetRangeKey();
            int.TryParse(rangeKey, out rankScore);
            int idx = scores.IndexOf(rankScore);
            // Without usePlayerRankRef, scores 100, 300, 200 sort to 100, 200, 300, so 300 gets
            // rank 3 - 2 = 1 and 100 gets rank 3. With it, when playerRank is 10 at index 5, an
            // item at index 7 gets 10 - (7 - 5) = 8.
            int rank = usePlayerRankRef ? (playerRank - (idx - playerScoreIdx)) : items.Count - idx;
            bool isPlayerScoreItem = (rankScore == playerScore);

            // One item can hold several accounts with the same score, and each of them becomes a
            // record at that item's rank.
            string[] accounts = ddbItem.GetAttributes("Accounts");
            foreach (string accountInfo in accounts)
            {
                // Each entry splits on "::" into account id, Facebook id and name; entries with
                // fewer than three parts are skipped.
                string[] parts = accountInfo.Split(new string[] { "::" }, StringSplitOptions.None);
                if (parts.Length < 3) continue;

                string accountId = parts[0];
                string facebookId = parts[1];
                string name = parts[2];

                // On the item whose score equals the player's, only the player's own account is
                // kept, so others tied with the player do not share that rank.
                if (isPlayerScoreItem && accountId != AccountPortal.CurrentAccountID)
                {
                    continue;
                }

                // The player's record takes the local display name and connected Facebook id
                // instead of the stored ones.
                if (accountId == AccountPortal.CurrentAccountID)
                {
                    name = ClientSettings.GetCurrentAccountDisplayName();
                    facebookId = AccountPortal.CurrentAccountConnectedFacebookID;
                    isPlayerRecordAdded = true;
                }

                Record record = new Record()
                {
                    rank = rank,
                    score = rankScore,
                    accountId = accountId,
                    facebookId = facebookId,
                    name = name,
                };

                List<Record> list;
                if (!output.TryGetValue(record.rank, out list))
                {
                    list = new List<Record>();
                    output.Add(record.rank, list);
                }
                list.Add(record);
            }
        }

        // Makes sure the player appears even when the fetched items do not include them.
        if (!isPlayerRecordAdded)
        {
            Record record = new Record()
            {
                rank = playerRank,
                score = playerScore,
                accountId = AccountPortal.CurrentAccountID,
                facebookId = AccountPortal.CurrentAccountConnectedFacebookID,
                name = ClientSettings.GetCurrentAccountDisplayName(),
            };

            List<Record> list;
            if (!output.TryGetValue(record.rank, out list))
            {
                list = new List<Record>();
                output.Add(record.rank, list);
            }
            list.Add(record);
        }

        return output;
    }

    /// <summary>
    /// Picks the one record to show for a rank, and the passed list is modified. It removes the
    /// player's own records and, if any record has a Facebook id, also those without one. It then
    /// returns a random survivor, or a default Record with a null accountId when none remain, which
    /// the caller skips.
    /// </summary>
    private Record GetRandomRankItem(List<Record> list)
    {
        Queue<Record> playerItems = new Queue<Record>();
        bool hasFacebook = false;
        foreach (Record record in list)
        {
            if (!string.IsNullOrEmpty(record.facebookId))
            {
                hasFacebook = true;
            }
            if (record.accountId == AccountPortal.CurrentAccountID)
            {
                playerItems.Enqueue(record);
            }
        }
        if (hasFacebook)
        {
            foreach (Record record in list)
            {
                if (string.IsNullOrEmpty(record.facebookId))
                {
                    playerItems.Enqueue(record);
                }
            }
        }
        while (playerItems.Count > 0)
        {
            list.Remove(playerItems.Dequeue());
        }
        if (list.Count == 0)
        {
            return new Record();
        }
        // Random.Range with int bounds excludes the upper bound, so idx is always a valid index.
        int idx = UnityEngine.Random.Range(0, list.Count);
        return list[idx];
    }

    /// <summary>
    /// Builds the global rows for the key of the current product and TheGame settings. A key not
    /// yet in globalKeys triggers ReQuery and returns; the callback adds the key before
    /// ReQuery_Global calls Refresh, so the second pass draws from the cache. The top items become
    /// at most one row per rank, shown in ascending rank order.
    /// </summary>
    private void Refresh_Global()
    {
        string key = LeaderboardHelper.Key(productId, TheGame.Mode, TheGame.Difficulty, TheGame.IsThapsterMode);

        int playerRankValue;
        int playerScoreValue;
        // The player's cached rank and score are read before the loaded check, so a first pass
        // that only requeries ignores them.
        bool hasPlayerRecord = GlobalLeaderboard.TryGetPlayerRankAndScore(key, out playerRankValue, out playerScoreValue);

        // check if cached or not
        if (!globalKeys.Contains(key))
        {
            ReQuery(delegate (ResponseBase r)
            {
                if (r.ok)
                {
                    globalKeys.Add(key);
                }
            });

            return;
        }

        Dictionary<int, Record> removeDic = new Dictionary<int, Record>();
        SortedDictionary<int, Record> playerRecords = new SortedDictionary<int, Record>();
        Record checkRecord = new Record();

        if (hasPlayerRecord)
        {
            // The best score is compared with the cached score before the header is filled from
            // the cache.
            int bestScore = AccountScoresTable.Instance.GetBestScore(TheGame.IsThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
            if (bestScore != playerScoreValue && !globalKeys.Contains(key))
            {
                ReQuery(delegate (ResponseBase r)
                {
                    if (r.ok)
                    {
                        globalKeys.Add(key);
                    }
                });
                return;
            }


            // The cached rank is shifted by one before display and before it is compared with the
            // ranks of the top rows.
            playerRankValue += 1;
            List<int> scoreList = new List<int>();
            checkRecord = new Record()
            {
                accountId = AccountPortal.CurrentAccountID,
                facebookId = AccountPortal.CurrentAccountConnectedFacebookID,
                name = AccountPortal.CurrentAccountDisplayName,
                rank = playerRankValue,
                score = playerScoreValue,
            };
            scoreList.Add(playerRankValue);

            // Names longer than 15 characters are cut to 15 and followed by an ellipsis, as in the
            // other name labels.
            if (checkRecord.name != null && checkRecord.name.Length > 15)
            {
                playerName.text = checkRecord.name.Substring(0, 15) + "...";
            }
            else
            {
                playerName.text = checkRecord.name;
            }

            playerRank.text = checkRecord.rank.ToString();
            playerScore.text = checkRecord.score.ToString("N0");
        }
        else
        {
            if (!globalKeys.Contains(key))
            {
                ReQuery(delegate (ResponseBase r)
                {
                    if (r.ok)
                    {
                        globalKeys.Add(key);
                    }
                });
                return;
            }

            playerName.text = Locale.Strings.Leaderboard_playForRecord;
            playerRank.text = string.Empty;
            playerScore.text = string.Empty;
        }

        // Rows are only built when the last top query returned entries; otherwise no row is added,
        // not even the no-record row.
        if (GlobalLeaderboard.lastTopCount > 0)
        {
            List<DdbItem> items = GlobalLeaderboard.tops.GetItems(key);
            // The player's values are passed so that CreateRecords can add the player at
            // playerRankValue when the player is absent from the items.
            Dictionary<int, List<Record>> records = CreateRecords(items, playerScoreValue, playerRankValue, false);

            List<int> scoreList = new List<int>();

            int idx = 1;

            // playerRecords is a SortedDictionary, so the rows come out by ascending rank whatever
            // order records iterates in.
            foreach (KeyValuePair<int, List<Record>> r in records)
            {
                if (scoreList.Contains(r.Key))
                {
                    continue;
                }

                Record record = GetRandomRankItem(r.Value);
                if (removeDic.ContainsKey(r.Key))
                {
                    record = removeDic[r.Key];
                }

                if (string.IsNullOrEmpty(record.accountId))
                {
                    continue;
                }
                // The player's rank is skipped here and added below only when it falls inside the
                // top count, so the player is never drawn twice.
                if (record.rank == checkRecord.rank)
                {
                    continue;
                }
                playerRecords.Add(record.rank, record);
                scoreList.Add(record.rank);
            }

            if (hasPlayerRecord)
            {
                // With a connected Facebook id only the header icon changes; without one, the
                // header name is replaced by the name read in Awake.
                if (!string.IsNullOrEmpty(AccountPortal.CurrentAccountConnectedFacebookID))
                {
                    playerIcon.SetFacebookId(AccountPortal.CurrentAccountConnectedFacebookID);
                }
                else if (accountName != null && accountName.Length > 15)
                {
                    playerName.text = accountName.Substring(0, 15) + "...";
                }
                else
                {
                    playerName.text = accountName;
                }

                playerRank.text = checkRecord.rank.ToString();
                playerScore.text = checkRecord.score.ToString("N0");

                // A player ranked beyond the top count appears only in the header.
                if (checkRecord.rank <= GlobalLeaderboard.lastTopCount)
                {
                    playerRecords.Add(checkRecord.rank, checkRecord);
                    Debug.Log("Player Already in top");
                }
            }


            idx = 1;
            foreach (KeyValuePair<int, Record> r in playerRecords)
            {
                // The row is named after its zero-padded rank, so for example rank 12 becomes
                // 3L_0000012.
                LeaderBoardItemControl_New item = CreateItem(string.Concat("3L_" + r.Key.ToString("0000000")));
                item.SetData(r.Key, r.Value.score, r.Value.name, r.Value.accountId, r.Value.facebookId);
                // Every second row has its background turned off, which gives alternating stripes.
                if (idx % 2 == 0)
                {
                    item.bg.enabled = false;
                }
                idx++;
                scoreList.Add(r.Key);
            }

            // When nothing is drawable, a single no-record message row is shown instead.
            if (playerRecords.Count == 0)
            {
                LeaderBoardItemControl_New item = CreateItem("3");
                item.SetText(Locale.Strings.Leaderboard_noRecord, null);
            }
        }
    }

    /// <summary>
    /// Builds the friends rows, and only while the connection can publish. With cached data for a
    /// key not yet in friendKeys, or with no cached data at all, it requeries and returns. With no
    /// data for a key that was already queried, nothing is drawn.
    /// </summary>
    private void Refresh_Friends()
    {
        if (!FacebookConnect.IsConnectedAndPublishable)
        {
            return;
        }

        string key = LeaderboardHelper.Key(productId, TheGame.Mode, TheGame.Difficulty, TheGame.IsThapsterMode);

        List<FriendsLeaderboardLevelData> datas = FriendsLeaderboard.GetDataCache(key);

        if (datas != null)
        {
            // check if cached or not
            if (!friendKeys.Contains(key))
            {
                ReQuery(delegate (ResponseBase r)
                {
                    if (r.ok)
                    {
                        friendKeys.Add(key);
                    }
                });

                return;
            }

            // The player's best score comes from the local table, not from the friends data.
            int thisScore = AccountScoresTable.Instance.GetBestScore(TheGame.IsThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);

            List<int> scores = new List<int>();

            scores.Add(thisScore);
            foreach (FriendsLeaderboardLevelData d in datas)
            {
                if (!scores.Contains(d.bestScore))
                {
                    scores.Add(d.bestScore);
                }
            }

            scores.Sort();
            // Ranks are dense over distinct scores, including the player's: scores 0, 50, 80 give
            // 80 rank 3 - 2 = 1, 50 rank 2 and 0 rank 3, and tied friends share a rank.
            int rank = scores.Count - scores.IndexOf(thisScore);

            // Both branches hide this row; the zero-score branch also puts the play-for-record
            // prompt in the header.
            LeaderBoardItemControl_New item = CreateItem(string.Concat("1_" + rank.ToString("0000000")));
            if (thisScore > 0)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(false);
                playerName.text = Locale.Strings.Leaderboard_playForRecord;
                playerRank.text = string.Empty;
                playerScore.text = string.Empty;
            }


            bool isPlayerScore = false;
            int playerScoreCount = 0;

            List<FriendsLeaderboardLevelData> datass = new List<FriendsLeaderboardLevelData>(datas);
            // The player joins the list only with a positive best score, so only then does the
            // loop below fill the header.
            if (thisScore > 0)
            {
                datass.Add(new FriendsLeaderboardLevelData()
                {
                    accountId = AccountPortal.CurrentAccountID,
                    facebookId = AccountPortal.CurrentAccountConnectedFacebookID,
                    bestScore = thisScore,
                    name = AccountPortal.CurrentAccountDisplayName
                });
            }

            // Sorting by best score, highest first, creates the rows in rank order.
            datass = datass.OrderByDescending(x => x.bestScore).ToList();


            int idx = 1;
            foreach (FriendsLeaderboardLevelData d in datass)
            {
                // Entries with a zero best score are skipped unless isPlayerScore is set.
                if (d.bestScore == 0)
                {
                    if (!isPlayerScore)
                    {
                        continue;
                    }
                }

                string permission = d.bestScore == 0 ? "3_" : "1_";
                if (d.bestScore == 0)
                {
                    playerScoreCount++;
                }
                int thisRank = scores.Count - scores.IndexOf(d.bestScore);
                // The row name is a prefix, the zero-padded rank and then the name, for example
                // 1_0000002 followed by the name, so tied friends get distinct names.
                LeaderBoardItemControl_New thisItem = CreateItem(string.Concat(permission + thisRank.ToString("0000000") + d.name));
                thisItem.SetDataFriend(thisRank, d.bestScore, d.name, d.accountId, d.facebookId);

                if (thisScore > 0)
                {
                    if (d.accountId == AccountPortal.CurrentAccountID)
                    {
                        if (d.name != null && d.name.Length > 15)
                        {
                            playerName.text = d.name.Substring(0, 15) + "...";
                        }
                        else
                        {
                            playerName.text = d.name;
                        }

                        playerRank.text = thisRank.ToString();
                        playerScore.text = d.bestScore.ToString("N0");
                    }
                }


                if (idx % 2 == 0)
                {
                    thisItem.bg.enabled = false;
                    thisItem.bg.sprite = null;
                }
                idx++;
            }

            // The no-record row appears only when there are no friends entries and the player has
            // no positive score.
            if (datass.Count == 0)
            {
                LeaderBoardItemControl_New item2 = CreateItem("3");
                item2.SetText(Locale.Strings.Leaderboard_noRecord, null);
            }
        }
        else
        {
            if (!friendKeys.Contains(key))
            {
                ReQuery(delegate (ResponseBase r)
                {
                    if (r.ok)
                    {
                        friendKeys.Add(key);
                    }
                });
                return;
            }
        }
    }

    /// <summary>
    /// Shows an updating row and starts the global query with the player's best score and account
    /// id. On success onFinish runs before Refresh; on error the updating row becomes an error
    /// message; any other result only calls onFinish. Unless the panel was destroyed, the callback
    /// clears requeryTransaction when it ends.
    /// </summary>
    private DatabaseHubTransaction ReQuery_Global(Action<ResponseBase> onFinish)
    {
        LeaderBoardItemControl_New playerItem = CreateItem("-");
        playerItem.SetText(Locale.Strings.Leaderboard_updating, null);

        int bestScore = AccountScoresTable.Instance.GetBestScore(TheGame.IsThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);

        requeryTransaction = LeaderboardQuery.QueryLevel_Global(isThapsterMode, AccountPortal.CurrentAccountID, productId, TheGame.Mode, TheGame.Difficulty, bestScore, delegate (LeaderboardQueryResponse r)
        {
            if (destroyed)
            {
                return;
            }

            if (r.ok)
            {
                if (onFinish != null)
                {
                    onFinish(r);
                }
                isGlobalQueried = true;
                Refresh();
            }
            else if (r.error)
            {
                if (onFinish != null)
                {
                    onFinish(r);
                }
                playerItem.SetText(Locale.Strings.Leaderboard_unableToLoadLeaderboard, null);
            }
            else
            {
                if (onFinish != null)
                {
                    onFinish(r);
                }
            }

            requeryTransaction = null;
        });
        return requeryTransaction;
    }

    /// <summary>
    /// Follows the same flow as ReQuery_Global for the friends query, which is given no score or
    /// account id; on error the row shows the friends-list message.
    /// </summary>
    private DatabaseHubTransaction ReQuery_Friends(Action<ResponseBase> onFinish)
    {
        LeaderBoardItemControl_New playerItem = CreateItem("-");
        playerItem.SetText(Locale.Strings.Leaderboard_updating, null);

        requeryTransaction = LeaderboardQuery.QueryLevel_Friends(isThapsterMode, productId, TheGame.Mode, TheGame.Difficulty, delegate (FriendsLeaderboardQueryResponse r)
        {
            if (destroyed)
            {
                return;
            }

            if (r.ok)
            {
                isFriendsQueried = true;

                if (onFinish != null)
                {
                    onFinish(r);
                }
                Refresh();

            }
            else if (r.error)
            {
                playerItem.SetText(Locale.Strings.Leaderboard_unableToLoadFriendsList, null);
                if (onFinish != null)
                {
                    onFinish(r);
                }
            }
            else
            {
                if (onFinish != null)
                {
                    onFinish(r);
                }
            }

            requeryTransaction = null;
        });

        return requeryTransaction;
    }

    /// <summary>
    /// Instantiates a row under content without keeping its world position and hands it the product
    /// id and TheGame difficulty. The row is recorded in items so that Clear removes it, and each
    /// new row becomes the last child of content.
    /// </summary>
    private LeaderBoardItemControl_New CreateItem(string name)
    {
        GameObject popup = UnityEngine.Object.Instantiate(leaderboardItem_prefab) as GameObject;
        popup.name = name;
        popup.transform.SetParent(this.content, false);

        LeaderBoardItemControl_New thisItem = popup.GetComponent<LeaderBoardItemControl_New>();

        thisItem.productId = productId;
        thisItem.difficulty = TheGame.Difficulty;

        items.Add(popup);

        return popup.GetComponent<LeaderBoardItemControl_New>();
    }

    /// <summary>
    /// Each row is detached and deactivated before Destroy, because Destroy only takes effect at
    /// the end of the frame; otherwise the old rows would still sit in content while new ones are
    /// built in the same frame.
    /// </summary>
    private void Clear()
    {
        foreach (GameObject gameObject in items)
        {
            gameObject.transform.parent = null;
            gameObject.SetActive(false);
            UnityEngine.Object.Destroy(gameObject);
        }

        items.Clear();
    }

    /// <summary>
    /// Switches to global only from Friends and only when no query is pending; choosing the list
    /// already shown does nothing.
    /// </summary>
    public void ToggleGlobal()
    {
        if (requeryTransaction != null)
        {
            return;
        }

        if (currentShow == LeaderboardType.Friends)
        {
            MeldaniaAnalyticsTagManager.TrackEventPreGame("toggle global leaderboard");
            currentShow = LeaderboardType.Global;
            Refresh();
        }
    }

    /// <summary>
    /// The mirror of ToggleGlobal: it switches to friends only from Global and only when no query
    /// is pending.
    /// </summary>
    public void ToggleFriend()
    {
        if (requeryTransaction != null)
        {
            return;
        }

        if (currentShow == LeaderboardType.Global)
        {
            MeldaniaAnalyticsTagManager.TrackEventPreGame("toggle friend leaderboard");
            currentShow = LeaderboardType.Friends;
            Refresh();
        }
    }

    /// <summary>
    /// Handles a change of the global toggle's value: it swaps the active and inactive tab sprites,
    /// then switches the list.
    /// </summary>
    public void ToggleGlobalChange(bool isOn)
    {
        globalTab.sprite = GlobalManager.instance.GetSprite("slice_tab_" + (isOn ? "active" : "deactive"));
        friendTab.sprite = GlobalManager.instance.GetSprite("slice_tab_" + (!isOn ? "active" : "deactive"));

        if (isOn)
        {
            ToggleGlobal();
        }
        else
        {
            ToggleFriend();
        }
    }

    /// <summary>
    /// Sets both toggles and both tab sprites to match the given choice; setting isOn to a new
    /// value can still raise the toggles' onValueChanged events.
    /// </summary>
    private void ForceGlobalToggle(bool isSelectedGlobal)
    {
        globalToggle.isOn = isSelectedGlobal;
        friendToggle.isOn = !isSelectedGlobal;

        globalTab.sprite = GlobalManager.instance.GetSprite("slice_tab_" + (isSelectedGlobal ? "active" : "deactive"));
        friendTab.sprite = GlobalManager.instance.GetSprite("slice_tab_" + (!isSelectedGlobal ? "active" : "deactive"));
    }

}
