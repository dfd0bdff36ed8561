/*
 * Builds and maintains a scrollable leaderboard panel that shows either global or Facebook-friends
 * rankings for one song, mode and difficulty. Setup stores the song context and drops cached data.
 * Refresh then clears the rows and draws the active tab from cached leaderboard data. When that
 * key has not been fetched yet, Refresh starts a ReQuery instead, and the query's success callback
 * records the key and calls Refresh again to draw it. Rows, splitters and the suggest item are
 * instantiated from prefabs and tracked in one list, so Clear can remove them all before each
 * redraw. While a query transaction is pending the tab toggles are ignored, and the shown tab is
 * saved as a static preference when the panel is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardControl : MonoBehaviour
{
    public GameObject leaderboardItem_prefab;
    public GameObject splitter_prefab;
    public GameObject suggest_prefab;
    public UITable table;
    public UIDraggableCamera draggableCamera;
    public UILabel label;
    public FacebookSignIn fbSignin;

    public enum LeaderboardType
    {
        None,

        Friends,
        Global,
    }

    /// <summary>
    /// Tab being shown; with None, Refresh draws no rows and only blanks the label.
    /// </summary>
    public LeaderboardType currentShow;

    /// <summary>
    /// Every GameObject made by the Create methods, so Clear can destroy them all.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();

    private bool isThapsterMode;
    private string productId;
    private Lane mode;
    private Difficulty difficulty;

    /// <summary>
    /// Leaderboard keys whose global or friends query has succeeded in this panel; while a key is
    /// absent, Refresh_Global or Refresh_Friends starts a requery instead of drawing.
    /// </summary>
    private List<string> globalKeys = new List<string>();
    private List<string> friendKeys = new List<string>();

    private bool isGlobalQueried;
    private bool isFriendsQueried;

    /// <summary>
    /// Pending query or null; while it is set, Toggle, ToggleGlobal and ToggleFriend do nothing,
    /// and OnDestroy aborts it.
    /// </summary>
    private DatabaseHubTransaction requeryTransaction = null;
    
    public UISprite globalSprite;
    public UISprite friendSprite;

    /// <summary>
    /// Tab to open with, kept in a static field so it carries over to later panels; when none is
    /// stored it picks Friends if Facebook is connected, otherwise Global.
    /// </summary>
    public static LeaderboardType PreferredLeaderboard
    {
        get
        {
            if (_preferredLeaderBoard == LeaderboardType.None)
            {
                if (FacebookConnect2.IsConnected)
                    return LeaderboardType.Friends;
                else
                    return LeaderboardType.Global;
            }
            else
                return _preferredLeaderBoard;
        }
        set
        {
            _preferredLeaderBoard = value;
        }
    }

    /// <summary>
    /// Returns false, so the publish check in Awake never moves the tab to Global.
    /// </summary>
    public static bool HasPreferredLeaderboard { get { return false; } }

    private static LeaderboardType _preferredLeaderBoard = LeaderboardType.None;
    /// <summary>
    /// Camera's starting local y, captured in Awake so Refresh can scroll back to the top of the
    /// list.
    /// </summary>
    private float cameraStartY;

    void Awake()
    {
        fbSignin.OnWritePermitted += OnWritePermitted;
        
        GlobalLeaderboard.ClearCache();
        FriendsLeaderboard.ClearCache();
        currentShow = PreferredLeaderboard;

        // A stored Friends preference falls back to Global when Facebook is not connected.
        if (currentShow == LeaderboardType.Friends)
        {
            if (!FacebookConnect2.IsConnected)
                currentShow = LeaderboardType.Global;
            else if (FacebookConnect.IsConnectedButNotPublishable && HasPreferredLeaderboard)
                currentShow = LeaderboardType.Global;
        }

        UpdateSprite();
        UpdateLabel();

        cameraStartY = this.draggableCamera.transform.localPosition.y;
    }

    /// <summary>
    /// Set in OnDestroy; query callbacks check it and return before touching rows that no longer
    /// exist.
    /// </summary>
    private bool destroyed = false;

    void OnDestroy()
    {
        ActivityView.Hide();
        destroyed = true;
        fbSignin.OnWritePermitted -= OnWritePermitted;
        // The tab shown at close becomes the preference for the next panel, and a query still in
        // flight is aborted below.
        PreferredLeaderboard = currentShow;
        GlobalLeaderboard.ClearCache();
        FriendsLeaderboard.ClearCache();

        if (requeryTransaction != null)
            requeryTransaction.Abort();
    }

    /// <summary>
    /// Raised by fbSignin when write permission is granted; redrawing lets the friends tab load,
    /// since Refresh_Friends needs publish permission.
    /// </summary>
    void OnWritePermitted()
    {
        Refresh();
    }

    void UpdateLabel()
    {
        if (this.label != null)
        {
            if (currentShow == LeaderboardType.Global)
            {
                this.label.text = Locale.Strings.Leaderboard_global;
            }
            else if (currentShow == LeaderboardType.Friends)
            {
                this.label.text = Locale.Strings.Leaderboard_friends;
            }
            else
            {
                this.label.text = string.Empty;
            }
        }

        // The Facebook sign-in button is shown only on the Friends tab; with None its state is
        // left as it was.
        if (this.fbSignin != null)
        {
            if (currentShow == LeaderboardType.Global)
            {
                this.fbSignin.gameObject.SetActive(false);
            }
            else if (currentShow == LeaderboardType.Friends)
            {
                this.fbSignin.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Flips between Global and Friends, logs the switch and redraws; ignored while a query is
    /// pending. Unlike ToggleGlobal and ToggleFriend, it leaves the tab sprites unchanged.
    /// </summary>
    public void Toggle()
    {
        if (this.requeryTransaction != null)
            return;
        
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
    /// Run before the first Refresh: stores the product and Thapster flag used for keys and rows,
    /// resets query state, and drops caches and rows. Keys are built from TheGame.Mode and
    /// TheGame.Difficulty rather than the mode and difficulty passed here.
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
    /// Order matters: rows are cleared and the label updated before drawing, and the table is
    /// repositioned afterwards, so the layout covers only the new rows.
    /// </summary>
    public void Refresh()
    {
        Clear();
        UpdateLabel();

        if (currentShow == LeaderboardType.Global)
        {
            Refresh_Global();
        }
        else if (currentShow == LeaderboardType.Friends)
        {
            Refresh_Friends();
        }
               
        table.Reposition();
        // Scrolls back to the start position and gives the camera a momentum of (0, -1).
        var p = this.draggableCamera.transform.localPosition;
        p.y = cameraStartY;
        this.draggableCamera.transform.localPosition = p;
        this.draggableCamera.currentMomentum = Vector2.up * -1f;
    }

    /// <summary>
    /// Clears rows, then starts the query for the current tab and returns its transaction, or null
    /// for None; onFinish gets the response before the success redraw.
    /// </summary>
    public DatabaseHubTransaction ReQuery(System.Action<ResponseBase> onFinish)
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
    /// One row candidate decoded from an entry of a leaderboard item's Accounts attribute.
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
    /// Groups rows by rank. Each item's range key is parsed as its score (0 if not numeric), and
    /// the scores are sorted ascending; a score's index is its first position in that list. Without
    /// the player reference, rank is item count minus index, so scores 100, 200, 300 rank 3, 2, 1.
    /// With the reference, ranks are offset from the player's: with player score 200 at rank 50,
    /// score 300 gets rank 49 and score 100 gets rank 51.
    /// </summary>
    private Dictionary<int, List<Record>> CreateRecords(List<DdbItem> items, int playerScore, int playerRank, bool usePlayerRankRef)
    {
        List<int> scoreSet = new List<int>();
        foreach (var item in items)
        {
            var score = 0;
            var rangeKey = item.GetRangeKey();
            int.TryParse(rangeKey, out score);
            scoreSet.Add(score);
        }

        scoreSet.Sort();
        var playerIndex = scoreSet.IndexOf(playerScore);
        var foundPlayerId = false;
        Dictionary<int, List<Record>> newRecords = new Dictionary<int, List<Record>>();
        foreach (var item in items)
        {
            var score = 0;
            var rangeKey = item.GetRangeKey();
            int.TryParse(rangeKey, out score);
            var index = scoreSet.IndexOf(score);
            var rank = usePlayerRankRef ? playerRank - (index - playerIndex) : items.Count - index;
            bool samePlayerScore = score == playerScore;

            // Each Accounts value splits on "::" into account id, Facebook id and name; values
            // with fewer than three parts are skipped.
            var accounts = item.GetAttributes("Accounts");
            foreach (var account in accounts)
            {
                var parts = account.Split(new string[] { "::" }, System.StringSplitOptions.None);
                if (parts.Length < 3)
                    continue;

                string accountId = parts[0];
                string facebookId = parts[1];
                string name = parts[2];


                // At the player's own score only the player's entry is kept, so other accounts
                // tied with the player are left out.
                if (samePlayerScore && accountId != AccountPortal.CurrentAccountID)
                    continue;

                // The player's entry takes the local display name and connected Facebook id
                // instead of the stored values.
                if (accountId == AccountPortal.CurrentAccountID)
                {
                    name = ClientSettings.GetCurrentAccountDisplayName();
                    facebookId = AccountPortal.CurrentAccountConnectedFacebookID;
                    foundPlayerId = true;
                }

                var record = new Record
                {
                    rank = rank,
                    score = score,
                    accountId = accountId,
                    facebookId = facebookId,
                    name = name
                };

                List<Record> list;
                if (!newRecords.TryGetValue(record.rank, out list))
                {
                    list = new List<Record>();
                    newRecords.Add(record.rank, list);
                }
                list.Add(record);
            }
        }
        
        // If no item held the player's account, a row is added at the given player rank and score,
        // so the result always contains the player.
        if (!foundPlayerId)
        {
            var record = new Record
            {
                rank = playerRank,
                score = playerScore,
                accountId = AccountPortal.CurrentAccountID,
                facebookId = AccountPortal.CurrentAccountConnectedFacebookID,
                name = ClientSettings.GetCurrentAccountDisplayName()
            };

            List<Record> list;
            if (!newRecords.TryGetValue(record.rank, out list))
            {
                list = new List<Record>();
                newRecords.Add(record.rank, list);
            }
            list.Add(record);
        }

        return newRecords;
    }

    /// <summary>
    /// Picks one row to stand for a rank. The player's own entries are removed, and if any entry
    /// has a Facebook id, entries without one are removed too. This changes the list passed in,
    /// which is the list held in the records dictionary. With nothing left it returns
    /// default(Record), whose null accountId makes callers skip the rank.
    /// </summary>
    private Record GetRandomRankItem(List<Record> list)
    {
        Queue<Record> removeQ = new Queue<Record>();
        bool hasFBOne = false;
        foreach (var v in list)
        {
            if (!string.IsNullOrEmpty(v.facebookId))
                hasFBOne = true;

            if (AccountPortal.CurrentAccountID == v.accountId)
                removeQ.Enqueue(v);
        }

        if (hasFBOne)
        {
            // remove non-fb players if there is any fb player in the same rank
            foreach (var v in list)
            {
                if (string.IsNullOrEmpty(v.facebookId))
                    removeQ.Enqueue(v);
            }
        }

        while (removeQ.Count > 0)
            list.Remove(removeQ.Dequeue());

        if (list.Count == 0)
            return default(Record);

        // The int overload of Range excludes the upper bound, so ri is always a valid index.
        var ri = UnityEngine.Random.Range(0, list.Count);
        return list[ri];
    }

    /// <summary>
    /// Draws the global tab: a "your rank" section with up to four neighbouring ranks from the
    /// prediction data, then a top-N section from the tops data. Until the key has been fetched
    /// successfully, it only starts a requery, and that query's success redraws.
    /// </summary>
    private void Refresh_Global()
    {
        string key = LeaderboardHelper.Key(
                            this.productId,
                            TheGame.Mode,
                            TheGame.Difficulty,
			                isThapsterMode: isThapsterMode
                            );

        int playerRank, playerScore;
        bool localPlayerRankFound = GlobalLeaderboard.TryGetPlayerRankAndScore(key, out playerRank, out playerScore);

        if (!globalKeys.Contains(key))
        {
            // The callback adds the key before ReQuery_Global calls Refresh, so the second pass
            // draws instead of querying again.
            ReQuery((r => { if (r.ok) globalKeys.Add(key); }));
            return;
        }

        // Rows shown in the player section, by rank, so the top section shows the same account for
        // those ranks.
        Dictionary<int, Record> displayedRecords = new Dictionary<int, Record>();

        if (localPlayerRankFound)
        {
            int bestScore = AccountScoresTable.Instance.GetBestScore(isThapsterMode,
                                productId, TheGame.Mode, TheGame.Difficulty);

            if (bestScore != playerScore)
            {
                if (!globalKeys.Contains(key))
                {
                    ReQuery((r => { if (r.ok) globalKeys.Add(key); }));
                    return;
                }
            }

            // The displayed rank is one more than the value from TryGetPlayerRankAndScore; for
            // example, 0 shows as #1.
            playerRank++;

            var dbItems = GlobalLeaderboard.prediction.GetItems(key);
            var records = CreateRecords(dbItems, playerScore, playerRank, true);

            CreateSplitter("0", Locale.Strings.Leaderboard_yourRank + ": #" + playerRank + GameModeKeys.GetDifficultyColor(TheGame.Difficulty) + " (" + GameModeKeys.GetLevelName(TheGame.Difficulty) + ")", true);
            // Row names order the panel as strings: splitter "0", then "1_" rows with a
            // seven-digit zero-padded rank, splitter "2", then "3_" rows, so "1_0000009" comes
            // before "1_0000010".
            var playerItem = CreateItem("1_" + playerRank.ToString("0000000"), true);
            playerItem.SetData(playerRank, playerScore, AccountPortal.CurrentAccountDisplayName, AccountPortal.CurrentAccountID, AccountPortal.CurrentAccountConnectedFacebookID);

            int counter = 0;
            int l = 0;
            List<int> usedRanks = new List<int>();
            usedRanks.Add(playerRank);
            // Looks outward from the player one step at a time and takes at most four unused
            // ranks: for rank 10, distance 1 tries 9 and 11, and distance 2 tries 8 and 12, up to
            // distance 4. Distance 0 matches the player's own rank, which is already used.
            while (l <= 4 && counter < 4 && counter < records.Count)
            {
                foreach (var kv in records)
                {
                    if (usedRanks.Contains(kv.Key))
                        continue;

                    if (kv.Key == playerRank + l || kv.Key == playerRank - l)
                    {
                        var valueArray = kv.Value;
                        var v = GetRandomRankItem(valueArray);

                        // No row is left for this rank after GetRandomRankItem's filtering.
                        if (string.IsNullOrEmpty(v.accountId))
                            continue;

                        var item = CreateItem("1_" + v.rank.ToString("0000000"), true);
                        item.SetData(v.rank, v.score, v.name, v.accountId, v.facebookId);

                        counter++;
                        usedRanks.Add(v.rank);
                        displayedRecords.Add(v.rank, v);


                        if (counter == 4)
                            break;
                    }
                }
                l++;
            }
        }
        else
        {
            if (!globalKeys.Contains(key))
            {
                // try requery
                ReQuery((r => { if (r.ok) globalKeys.Add(key); }));
                return;
            }

            // Without a stored rank, the player row shows a prompt to play instead of a rank and
            // score.
            CreateSplitter("0", Locale.Strings.Leaderboard_yourRank + GameModeKeys.GetDifficultyColor(TheGame.Difficulty) + " (" + GameModeKeys.GetLevelName(TheGame.Difficulty) + ")", true);
            var playerItem = CreateItem("1", true);
            playerItem.SetText(Locale.Strings.Leaderboard_playForRecord, AccountPortal.CurrentAccountConnectedFacebookID, AccountPortal.CurrentAccountID);
        }

        {
            // The top section is drawn only when the last top query reported a positive count.
            if (GlobalLeaderboard.lastTopCount > 0)
            {
                CreateSplitter("2", Locale.Strings.Leaderboard_top + " " + GlobalLeaderboard.lastTopCount, true);

                var dbItems = GlobalLeaderboard.tops.GetItems(key);
                // Here rank comes from item order alone: the highest of n scores is rank 1.
                var records = CreateRecords(dbItems, playerScore, playerRank, false);

                List<int> usedRanks = new List<int>();

                foreach (var kv in records)
                {
                    // The player's own row joins the top list only when records has the player's
                    // rank and that rank lies within 1..lastTopCount.
                    if (kv.Key == playerRank && playerRank > 0 && playerRank <= GlobalLeaderboard.lastTopCount)
                    {
                        var item = CreateItem("3_" + playerRank.ToString("0000000"), true);
                        item.SetData(playerRank, playerScore, AccountPortal.CurrentAccountDisplayName, AccountPortal.CurrentAccountID, AccountPortal.CurrentAccountConnectedFacebookID);
                        usedRanks.Add(playerRank);
                        break;
                    }
                }

                foreach (var kv in records)
                {
                    if (usedRanks.Contains(kv.Key))
                        continue;

                    var valueArray = kv.Value;
                    var v = GetRandomRankItem(valueArray);
                    // A rank already shown in the player section reuses that same row.
                    if (displayedRecords.ContainsKey(kv.Key))
                        v = displayedRecords[kv.Key];

                    if (string.IsNullOrEmpty(v.accountId))
                        continue;

                    var item = CreateItem("3_" + v.rank.ToString("0000000"), true);
                    item.SetData(v.rank, v.score, v.name, v.accountId, v.facebookId);
                    usedRanks.Add(v.rank);
                }

                if (records.Count == 0)
                {
                    var item = CreateItem("3", true);
                    item.SetText(Locale.Strings.Leaderboard_noRecord, null);
                }
            }
        }
    }

    /// <summary>
    /// Draws the friends tab from the cached friends list, and only when Facebook is connected with
    /// publish permission. Ranks are dense: the player's best score and each distinct friend score
    /// are sorted ascending, and rank is count minus index. For example, a player at 300 with
    /// friends at 500, 300 and 0 gives the set 0, 300, 500, so 500 ranks 1, the player ranks 2 and
    /// 0 ranks 3; equal scores share a rank.
    /// </summary>
    private void Refresh_Friends()
    {
        if (FacebookConnect.IsConnectedAndPublishable == false)
            return;

        string key = LeaderboardHelper.Key(this.productId, TheGame.Mode, TheGame.Difficulty, isThapsterMode: isThapsterMode);

        // player item
        {
            var dbItems = FriendsLeaderboard.GetDataCache(key);
            if (dbItems != null)
            {
                if (!friendKeys.Contains(key))
                {
                    ReQuery(r => { if (r.ok) friendKeys.Add(key); });
                    return;
                }

                int bestScore = AccountScoresTable.Instance.GetBestScore(isThapsterMode,
                    productId, TheGame.Mode, TheGame.Difficulty);

                List<int> scoreSet = new List<int>();
                scoreSet.Add(bestScore);
                foreach(var fl in dbItems)
                {
                    if (!scoreSet.Contains(fl.bestScore))
                        scoreSet.Add(fl.bestScore);
                }
                scoreSet.Sort();

                CreateSplitter("0", Locale.Strings.Leaderboard_friendsRanking + GameModeKeys.GetDifficultyColor(TheGame.Difficulty) + " (" + GameModeKeys.GetLevelName(TheGame.Difficulty) + ")", true);
                var playerRank = scoreSet.Count - scoreSet.IndexOf(bestScore);
                var playerItem = CreateItem("1_" + playerRank.ToString("0000000"), true);
                // A best score of 0 shows the play prompt instead of a rank.
                if (bestScore > 0)
                    playerItem.SetDataFriend(playerRank, bestScore, AccountPortal.CurrentAccountDisplayName, AccountPortal.CurrentAccountID, AccountPortal.CurrentAccountConnectedFacebookID);
                else
                    playerItem.SetText(Locale.Strings.Leaderboard_playForRecord, AccountPortal.CurrentAccountConnectedFacebookID, AccountPortal.CurrentAccountID);
                

                bool createdInviteHeader = false;
                bool createdInviteMoreHeader = true;
                int notPlayed = 0;
                // Zero-score friends are skipped while createdInviteHeader is false. Each other
                // row's name puts the friend's name after the padded rank, so friends sharing a
                // rank sort by name.
                foreach (var fl in dbItems)
                {
                    if (fl.bestScore == 0 && createdInviteHeader == false)
                        continue;

                    var prefix = fl.bestScore == 0 ? "3_" : "1_";
                    if (fl.bestScore == 0)
                        notPlayed++;

                    var rank = scoreSet.Count - scoreSet.IndexOf(fl.bestScore);
                    var item = CreateItem(prefix + rank.ToString("0000000") + fl.name, true);
                    item.SetDataFriend(rank, fl.bestScore, fl.name, fl.accountId, fl.facebookId);

                }

                if (createdInviteHeader && notPlayed > 0)
                    CreateSplitter("2", Locale.Strings.Leaderboard_inviteFriendToPlay, true);

                // Splitter "4" and suggest item "5" sort after every "1_" and "3_" row.
                if (createdInviteMoreHeader)
                {
                    CreateSplitter("4", Locale.Strings.Leaderboard_inviteMoreFriends, true);
                    CreateSuggestItem("5");
                }
            }
            else
            {
                // With no cached list and the key not yet fetched, a query starts; if the key was
                // fetched but the cache is still null, nothing is drawn.
                if (!friendKeys.Contains(key))
                {
                    // try requery
                    ReQuery((r => { if (r.ok) friendKeys.Add(key); }));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Shows an "updating" placeholder row, then queries the global board with the player's best
    /// score. On success the callback runs onFinish, then Refresh, whose Clear removes the
    /// placeholder. On error the placeholder shows a load failure. Unless the panel was destroyed,
    /// the pending transaction is cleared last.
    /// </summary>
    private DatabaseHubTransaction ReQuery_Global(System.Action<ResponseBase> onFinish)
    {
        // The placeholder is named "-", which as a string sorts before "0", and it is not wired to
        // the drag camera.
        var playerItem = CreateItem("-", false);
        playerItem.SetText(Locale.Strings.Leaderboard_updating, null);
        table.Reposition();

        int bestScore = AccountScoresTable.Instance.GetBestScore(isThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
        requeryTransaction = LeaderboardQuery.QueryLevel_Global(isThapsterMode, AccountPortal.CurrentAccountID, productId, TheGame.Mode, TheGame.Difficulty, bestScore,
            r =>
            {
                // The panel can be destroyed while the query runs; return before touching its
                // rows.
                if (destroyed) return;
                
                if (r.ok)
                {
                    if(onFinish != null) onFinish(r);
                    isGlobalQueried = true;
                    Refresh();
                }
                else if (r.error)
                {
                    if (onFinish != null) onFinish(r);
                    playerItem.SetText(Locale.Strings.Leaderboard_unableToLoadLeaderboard, null);
                }
                else
                {
                    if (onFinish != null) onFinish(r);
                }

                requeryTransaction = null;
            });

        return requeryTransaction;
    }


    /// <summary>
    /// Same flow as ReQuery_Global, but for the friends list and without a best score; on success
    /// isFriendsQueried is set before onFinish and the redraw.
    /// </summary>
    private DatabaseHubTransaction ReQuery_Friends(System.Action<ResponseBase> onFinish)
    {
        var playerItem = CreateItem("-", false);
        playerItem.SetText(Locale.Strings.Leaderboard_updating, null);
        table.Reposition();
        requeryTransaction = LeaderboardQuery.QueryLevel_Friends(isThapsterMode, productId, TheGame.Mode, TheGame.Difficulty, r =>
        {
            if (destroyed) return;
            
            if (r.ok)
            {
                isFriendsQueried = true;
                if (onFinish != null) onFinish(r);
                Refresh();
            }
            else if (r.error)
            {
                playerItem.SetText(Locale.Strings.Leaderboard_unableToLoadFriendsList, null);
                if (onFinish != null) onFinish(r);
            }
            else
            {
                if (onFinish != null) onFinish(r);
            }

            requeryTransaction = null;
        });

        return requeryTransaction;
    }

    /// <summary>
    /// Adds the friend-suggestion item and hands it the drag camera, product and difficulty.
    /// </summary>
    public void CreateSuggestItem(string name)
    {
        var go = GameObject.Instantiate(this.suggest_prefab) as GameObject;
        go.name = name;
        // Assigning transform.parent keeps the world position, so local position and scale are
        // reset afterwards to the parent's origin at unit scale; the table lays the children out
        // later.
        go.transform.parent = this.gameObject.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        var item = go.GetComponent<LeaderboardSuggestFriend>();
        item.dragCamera.draggableCamera = draggableCamera;
        item.productId = this.productId;
        item.difficulty = TheGame.Difficulty;

        items.Add(go);
    }

    public void CreateSplitter(string name, string text, bool allowDrag)
    {
        var go = GameObject.Instantiate(this.splitter_prefab) as GameObject;
        go.name = name;
        go.transform.parent = this.gameObject.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        var item = go.GetComponent<LeaderboardSplitter>();
        item.SetText(text);
        if (allowDrag)
            item.dragCamera.draggableCamera = draggableCamera;
        items.Add(go);
    }

    /// <summary>
    /// Instantiates a row under this panel with the current product and difficulty and registers it
    /// for Clear; with allowDrag false the row's drag camera stays unset.
    /// </summary>
    LeaderboardItemControl CreateItem(string name, bool allowDrag)
    {
        var go = GameObject.Instantiate(this.leaderboardItem_prefab) as GameObject;
        go.name = name;
        go.transform.parent = this.gameObject.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        LeaderboardItemControl item = go.GetComponent<LeaderboardItemControl>();
        item.productId = this.productId;
        item.difficulty = TheGame.Difficulty;
        if (allowDrag)
            item.dragCamera.draggableCamera = draggableCamera;

        items.Add(go);

        return go.GetComponent<LeaderboardItemControl>();
    }

    /// <summary>
    /// Destroy takes effect only at the end of the frame, so each child is first detached and
    /// deactivated. Otherwise the Reposition that Refresh calls right after would still find the
    /// old rows as children of this panel.
    /// </summary>
    private void Clear()
    {
        foreach (var child in items)
        {
            child.transform.parent = null;
            child.SetActive(false);
            GameObject.Destroy(child);
        }
        items.Clear();
    }

    /// <summary>
    /// Gives the active tab's button "blue_bt" and the other "grey_bt"; with None both sprites stay
    /// as they are.
    /// </summary>
    void UpdateSprite()
    {
        if (currentShow == LeaderboardType.Global)
        {
            if (this.globalSprite != null)
                this.globalSprite.spriteName = "blue_bt";

            if (this.friendSprite != null)
                this.friendSprite.spriteName = "grey_bt";
        }
        else if (currentShow == LeaderboardType.Friends)
        {
            if (this.globalSprite != null)
                this.globalSprite.spriteName = "grey_bt";

            if (this.friendSprite != null)
                this.friendSprite.spriteName = "blue_bt";
        }
    }

    /// <summary>
    /// Switches to Global only from Friends, logs the switch, updates the tab sprites and redraws;
    /// ignored while a query is pending.
    /// </summary>
    public void ToggleGlobal()
    {
        if (this.requeryTransaction != null)
            return;

        if (this.currentShow == LeaderboardType.Friends)
        {
            MeldaniaAnalyticsTagManager.TrackEventPreGame("toggle global leaderboard");
            currentShow = LeaderboardType.Global;
            UpdateSprite();
            Refresh();
        }
    }

    /// <summary>
    /// Mirror of ToggleGlobal for the Friends tab.
    /// </summary>
    public void ToggleFriend()
    {
        if (this.requeryTransaction != null)
            return;

        if (this.currentShow == LeaderboardType.Global)
        {
            MeldaniaAnalyticsTagManager.TrackEventPreGame("toggle friend leaderboard");
            currentShow = LeaderboardType.Friends;
            UpdateSprite();
            Refresh();
        }
    }
}
