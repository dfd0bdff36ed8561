/*
 * Displays one leaderboard row: rank, score and name labels, a profile icon set from a Facebook
 * id, and a background the panel can turn off for striping. SetText turns the row into a message
 * row. SetData fills a global entry, where -1 marks a missing rank or score, and SetDataFriend
 * fills a friends entry, where a zero score means no play yet.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardItemControl_New : MonoBehaviour
{

    public GameObject profileImageRoot;

    public RawImage profileImage;

    public Text rankLabel;

    public Text nameLabel;

    public Text scoreLabel;

    public LeaderboardItemIcon icon;

    public Image bg;

    private bool isInvite;

    private string facebookId;

    public string productId;

    public Difficulty difficulty;

    public void SetText(string text, string facebookId)
    {
        SetText(text, facebookId, null);
    }

    /// <summary>
    /// Blanks the rank and score so only the message shows; without a Facebook id the profile image
    /// is hidden.
    /// </summary>
    public void SetText(string text, string facebookId, string accountId)
    {
        this.rankLabel.text = string.Empty;
        this.scoreLabel.text = string.Empty;
        this.nameLabel.text = text;

        if (string.IsNullOrEmpty(facebookId))
        {
            profileImageRoot.SetActive(false);
        }
        else
        {
            icon.SetFacebookId(facebookId);
        }
    }

    /// <summary>
    /// A missing name, or the player's own row while FacebookConnect2 is not connected, falls back
    /// to ClientSettings.GetTempDisplayName. Names over 15 characters are cut to 15 and followed by
    /// an ellipsis.
    /// </summary>
    public void SetData(int rank, int score, string name, string accountId, string facebookId)
    {
        this.facebookId = facebookId;
        this.rankLabel.text = (rank == -1) ? "-" : rank.ToString("N0");
        this.scoreLabel.text = (score == -1) ? "-" : score.ToString("N0");

        bool isCurrentAccount = (accountId == AccountPortal.CurrentAccountID);

        string displayName = ClientSettings.LimitNameString(name);
        if ((string.IsNullOrEmpty(displayName)) || ((isCurrentAccount) && !FacebookConnect2.IsConnected))
        {
            displayName = ClientSettings.GetTempDisplayName(accountId);
        }

        if (displayName != null && displayName.Length > 15)
        {
            displayName = displayName.Substring(0, 15) + "...";
        }

        this.nameLabel.text = displayName;


        // Rank -1 hides the profile picture.
        if (rank == -1)
        {
            profileImageRoot.SetActive(false);
        }

        icon.SetFacebookId(facebookId);
    }

    /// <summary>
    /// With a zero score the rank shows - and the score shows Invite, except on the player's own
    /// row, where the score shows -. Other accounts with a zero score are marked as invite rows.
    /// </summary>
    public void SetDataFriend(int rank, int score, string name, string accountId, string facebookId)
    {
        this.facebookId = facebookId;
        this.rankLabel.text = (score == 0) ? "-" : rank.ToString("N0");
        this.scoreLabel.text = (score == 0) ? "Invite" : score.ToString("N0");

        string displayName = string.IsNullOrEmpty(name) ? ClientSettings.GetTempDisplayName(accountId) : ClientSettings.LimitNameString(name);
        if (displayName != null && displayName.Length > 15)
        {
            displayName = displayName.Substring(0, 15) + "...";
        }
        this.nameLabel.text = displayName;

        if (accountId == AccountPortal.CurrentAccountID)
        {
            if (score == 0)
            {
                this.scoreLabel.text = "-";
            }
        }
        else
        {
            if (score == 0)
            {
                isInvite = true;
            }
        }
        icon.SetFacebookId(facebookId);
    }
}
