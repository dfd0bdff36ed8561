/*
 * Drives one leaderboard row: the Set methods fill in its rank, score, name, profile icon and
 * highlight. SetDataFriend turns another player's zero-score row into an invite, and Call then
 * sends a Facebook app request challenging that friend to the row's song and difficulty.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardItemControl : MonoBehaviour
{
    public UITexture profileImage;
    public UILabel rankLabel;
    public UILabel nameLabel;
    public UILabel scoreLabel;
    public UITiledSprite background;
    public UIDragCamera dragCamera;
    public LeaderboardItemIcon icon;
    public UISlicedSprite bg;

    /// <summary>
    /// Set by SetDataFriend for another player's zero-score row; Call acts only when this is set
    /// and a Facebook id is stored.
    /// </summary>
    private bool isInvite;
    private string facebookId;
    
    public string productId;
    public Difficulty difficulty;

    public void Call()
    {
        if (isInvite && !string.IsNullOrEmpty(this.facebookId))
        {
            string songName = ProductsTable.Instance.GetDisplayName(productId);
            string artistId = ProductsTable.Instance.GetArtistId(productId);
            string artistName = ArtistsTable.Instance.GetArtistName(artistId);

            // The dialog parameters name the recipient. The data payload carries the sender's
            // account id, Facebook id and name, plus the product and difficulty, serialized to
            // JSON by MiniJSON.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("title", "Challenge your friend");
            param.Add("message", "Let's play \"" + artistName + " - " + songName + "\" on " + GameModeKeys.GetLevelName(difficulty) + " difficulty, can you beat me?");
            param.Add("to", facebookId);
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("a", AccountPortal.CurrentAccountID);
            data.Add("f", AccountPortal.CurrentAccountConnectedFacebookID);
            data.Add("n", AccountPortal.CurrentAccountDisplayName);
            data.Add("p", productId);
            data.Add("d", difficulty);
            param.Add("data", MiniJSON.Serialize(data));
            FacebookConnect2.ShowDialog("apprequests", param);
        }
    }

    public void SetText(string text, string facebookId)
    {
        SetText(text, facebookId, null);
    }

    /// <summary>
    /// Shows a message in the name label with rank and score blanked; without a Facebook id the
    /// profile image is hidden, and the current account's row turns green.
    /// </summary>
    public void SetText(string text, string facebookId, string accountId)
    {
        this.rankLabel.text = string.Empty;
        this.scoreLabel.text = string.Empty;
        this.nameLabel.text = text;


        if (string.IsNullOrEmpty(facebookId))
        {
            profileImage.enabled = false;
        }
        else
        {
            this.icon.SetFacebookId(facebookId);
        }

        if (accountId == AccountPortal.CurrentAccountID)
            this.background.color = Color.green;
    }

    /// <summary>
    /// A rank or score of -1 displays "-". The name is shortened by LimitNameString and falls back
    /// to a temporary name when it is empty, or when this is the player and Facebook is not
    /// connected.
    /// </summary>
    public void SetData(int rank, int score, string name, string accountId, string facebookId)
    {
        this.facebookId = facebookId;

        this.rankLabel.text = rank == -1 ? "-" : rank.ToString();
        this.scoreLabel.text = score == -1 ? "-" : score.ToString();
        var isCurrentUser = accountId == AccountPortal.CurrentAccountID;
        var limitedName = ClientSettings.LimitNameString(name);
        if (string.IsNullOrEmpty(limitedName) || (isCurrentUser && !FacebookConnect2.IsConnected))
            limitedName = ClientSettings.GetTempDisplayName(accountId);
        this.nameLabel.text = limitedName;

        if (rank == -1)
        {
            this.profileImage.enabled = false;
        }

        if (accountId == AccountPortal.CurrentAccountID)
            this.background.color = Color.green;

        this.icon.SetFacebookId(facebookId);
    }

    /// <summary>
    /// A score of 0 means the friend has not played: rank shows "-" and score shows "Invite",
    /// except on the player's own row, where score shows "-".
    /// </summary>
    public void SetDataFriend(int rank, int score, string name, string accountId, string facebookId)
    {
        this.facebookId = facebookId;

        this.rankLabel.text = score == 0 ? "-" : rank.ToString();
        this.scoreLabel.text = score == 0 ? "Invite" : score.ToString();
        this.nameLabel.text = string.IsNullOrEmpty(name) ? ClientSettings.GetTempDisplayName(accountId) : ClientSettings.LimitNameString(name);

        if (accountId == AccountPortal.CurrentAccountID)
        {
            this.background.color = Color.green;
            if (score == 0)
                this.scoreLabel.text = "-";
        }
        else if (score == 0)
        {
            this.isInvite = true;
            this.bg.gameObject.SetActive(true);
        }

        this.icon.SetFacebookId(facebookId);
    }
}
