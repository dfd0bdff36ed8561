/*
 * Shows trophy progress for one product, lane, difficulty and mode: three trophy widgets, how
 * often each trophy was earned, and the reward for earning all of them. Set stores these four keys
 * and fills the widgets, counts and reward table, then UpdateRewardUI chooses which result panels
 * show. GetRewardsCallback reuses the stored keys to try completing the all-trophy achievement,
 * then restarts the pre-game dialog or refreshes the panels. Set must run before the callback,
 * because the callback reads only the fields that Set writes.
 */
using UnityEngine;

public class TrophyWindow : MonoBehaviour
{
    /// <summary>
    /// Read only by the claim callback; when it is non-null, a successful claim can restart that
    /// dialog instead of refreshing this window.
    /// </summary>
    internal PreGameDialog pregameDialogToRestart;

    public TrophyWidget  clearWidget;
    public TrophyWidget  allComboWidget;
    public TrophyWidget  allPerfectOrThapsterWidget;

    public UILabel       clearCount;
    public UILabel       allComboCount;
    public UILabel       allPerfectOrThapsterCount;

    public UILabel getRewardLabel;

    public UILabel completedLabel;
    public UILabel rewardLabel;

    public ModeLabel modeLabel;
    public ModeIcon modeIcon;

    public GameObject result_completed;
    public GameObject result_getRewards;
    public GameObject result_rewards;

    public PriceWidgetTable priceWidgetTable;


    private bool          isThapsterMode;
    private string        productId;
    private Lane          lane;
    private Difficulty    difficulty;

    void Start()
    {
        getRewardLabel.text = Locale.Strings.TrophyWindow_getRewardLabel;
        completedLabel.text = Locale.Strings.TrophyWindow_completedLabel;
        rewardLabel.text    = Locale.Strings.TrophyWindow_rewardLabel;

        // The mode label and icon start hidden, and nothing here shows them again.
        modeLabel.gameObject.SetActive(false);
        modeIcon.gameObject.SetActive(false);
    }

    public void Set(bool isThapsterMode, string productId, Lane lane, Difficulty difficulty)
    {
        this.isThapsterMode = isThapsterMode;
        this.productId = productId;
        this.lane = lane;
        this.difficulty = difficulty;

        clearWidget.Set(TrophyType.Clear, isThapsterMode, productId, lane, difficulty);
        allComboWidget.Set(TrophyType.AllCombo, isThapsterMode, productId, lane, difficulty);
        allPerfectOrThapsterWidget.Set(TrophyType.AllPerfectOrThapster, isThapsterMode, productId, lane, difficulty);

        int clear = AccountScoresTable.Instance.GetClearCount(isThapsterMode, productId, lane, difficulty);
        int combo = AccountScoresTable.Instance.GetAllComboCount(isThapsterMode, productId, lane, difficulty);
        int perfectOrThapster = AccountScoresTable.Instance.GetAllPerfectOrThapsterCount(isThapsterMode, productId, lane, difficulty);

        // Example: a clear count of 3 shows "x3"; a count of zero or less leaves the label empty.
        clearCount.text = clear > 0 ? ("x" + clear) : string.Empty;
        allComboCount.text = combo > 0 ? ("x" + combo) : string.Empty;
        allPerfectOrThapsterCount.text = perfectOrThapster > 0 ? ("x" + perfectOrThapster) : string.Empty;

        // The table is cleared first so repeated Set calls do not stack rewards; the rewards come
        // from the base achievement id's JSON.
        priceWidgetTable.Clear();
        var allTrophyAchievementIdBase = TrophyHelper.GetAllTrophyAchievementIdBase(isThapsterMode, productId, lane, difficulty);
        priceWidgetTable.Add(AchievementsTable.Instance.GetRewardsJSON(allTrophyAchievementIdBase));

        UpdateRewardUI();
    }

    /// <summary>
    /// Three cases: if not every trophy is earned, only the reward list shows, with its label; if
    /// all are earned and the account achievement is completed, only the completed panel shows; if
    /// all are earned but it is not completed, the claim button and rewards show without the reward
    /// label.
    /// </summary>
    private void UpdateRewardUI()
    {
        bool isAllTrophy = TrophyHelper.IsAllTrophy(isThapsterMode, productId, lane, difficulty);
        string achievementIdBase = TrophyHelper.GetAllTrophyAchievementIdBase(isThapsterMode, productId, lane, difficulty);
        string achievementIdAccount = TrophyHelper.GetAllTrophyAchievementIdAccount(isThapsterMode, productId, lane, difficulty);
        if (isAllTrophy)
        {
            rewardLabel.enabled = false;

            if (AccountAchievementsTable.Instance.IsCompleted(achievementIdAccount))
            {
                result_completed.SetActive(true);
                result_getRewards.SetActive(false);
                result_rewards.SetActive(false);
            }
            else
            {
                result_completed.SetActive(false);
                result_getRewards.SetActive(true);
                result_rewards.SetActive(true);
            }
        }
        else
        {
            rewardLabel.enabled = true;

            result_completed.SetActive(false);
            result_getRewards.SetActive(false);
            result_rewards.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing once the account achievement is completed; otherwise it hands both the base id
    /// and the account id to TryComplete.
    /// </summary>
    private void GetRewardsCallback()
    {
        string achievementIdAccount = TrophyHelper.GetAllTrophyAchievementIdAccount(isThapsterMode, productId, lane, difficulty);

        if (AccountAchievementsTable.Instance.IsCompleted(achievementIdAccount) == false)
        {
            string achievementIdBase = TrophyHelper.GetAllTrophyAchievementIdBase(isThapsterMode, productId, lane, difficulty);
            AchievementCompleteDialogNewUI.TryComplete(achievementIdBase,
                                                       achievementIdAccount,
                                                       Locale.Strings.AchievementDialog_tutorialComplete,
                                                       null,
                                                       delegate (bool isJustCompleted)
                                                       {
                                                           // A restart happens only when a pre-game dialog is
                                                           // attached and the claim either just completed or a
                                                           // Facebook connection is active; in every other
                                                           // case, the panels are refreshed to match the new
                                                           // state.
                                                           if (this.pregameDialogToRestart != null && (isJustCompleted || FacebookConnect2.IsConnected))
                                                           {
                                                               this.pregameDialogToRestart.Restart();
                                                           }
                                                           else
                                                           {
                                                               UpdateRewardUI();
                                                           }
                                                       });
        }
    }
}
