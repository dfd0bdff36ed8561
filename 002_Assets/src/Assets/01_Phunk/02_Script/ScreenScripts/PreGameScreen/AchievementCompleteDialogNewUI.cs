/*
 * Records each completion on the device before asking the server, so a completion made without an
 * account, or one whose request failed, is still kept. TryComplete stores the entry and calls
 * Send. TryRestorePendingAchievements gathers the current account's stored entries not yet marked
 * done, and RestoreNext sends them one at a time, each starting only after the previous callback
 * fires. On success, Send updates balances and the account achievements table, marks the entry
 * done and opens a dialog. That dialog reports true to the caller when it is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Completes an achievement on the server (core/achc), which grants its rewards, and shows them.
// The completion is kept on the device ("Achievement_<account>_<account achievement id>"): pending until the
// server confirms it, then done; TryRestorePendingAchievements sends the pending ones again.
public class AchievementCompleteDialogNewUI : MonoBehaviour
{
    /// <summary>
    /// The value stored once the server has confirmed; any other stored value is the pending entry
    /// "achievementId\nmessage".
    /// </summary>
    const string Done = "done";

    public Text messageText;
    public RawImage iconImage;
    public PriceWidgetTableNewUI rewardsTable;

    Action closed;

    static string Key(string accountId, string accountAchievementId)
    {
        return "Achievement_" + accountId + "_" + accountAchievementId;
    }

    // Whether the account completed the achievement on this device, confirmed or not.
    public static bool GetAchievementCompleted(string achievementId, string accountAchievementId, string accountId)
    {
        // Any stored value counts, pending or done; achievementId is not part of the key.
        return PlayerPrefSettings.GetString(Key(accountId, accountAchievementId), null) != null;
    }

    // Calls back true once the rewards of a new completion were shown, false when it was done before or failed.
    public static void TryComplete(string achievementId, string accountAchievementId, string message, Texture icon, Action<bool> justCompleted)
    {
        // A completion the account table already holds gives false and leaves the stored entries
        // untouched.
        if (AccountAchievementsTable.Instance.IsCompleted(accountAchievementId))
        {
            justCompleted(false);
            return;
        }
        if (!AccountPortal.HasCurrentAccountID)
        {
            // Without an account, the entry goes under "Anonymous" and nothing is sent;
            // TryRestorePendingAchievements reads only the current account's prefix, so it does
            // not resend these.
            PlayerPrefSettings.SetString(Key("Anonymous", accountAchievementId), achievementId + "\n" + message);
            justCompleted(false);
            return;
        }
        // Stored before sending, so the entry survives a failed request as pending.
        PlayerPrefSettings.SetString(Key(AccountPortal.CurrentAccountID, accountAchievementId), achievementId + "\n" + message);
        Send(achievementId, accountAchievementId, message, icon, justCompleted);
    }

    // Sends the completions still pending for the account, one after another; shown is called if a dialog opened.
    public static void TryRestorePendingAchievements(Action done, Texture icon, Action shown)
    {
        var pending = new Queue<string>();
        if (AccountPortal.HasCurrentAccountID)
        {
            // Entries marked done are skipped, and everything else under the account's prefix is
            // resent.
            foreach (var key in PlayerPrefSettings.GetKeysWithPrefix(Key(AccountPortal.CurrentAccountID, "")))
            {
                if (PlayerPrefSettings.GetString(key, null) != Done)
                {
                    pending.Enqueue(key);
                }
            }
        }
        // With no account or nothing pending, done is called at once.
        RestoreNext(pending, done, icon, shown);
    }

    static void RestoreNext(Queue<string> pending, Action done, Texture icon, Action shown)
    {
        if (pending.Count == 0)
        {
            if (done != null)
            {
                done();
            }
            return;
        }
        var key = pending.Dequeue();
        // Split at the first newline only, so a message containing newlines stays whole; an entry
        // without a newline gets an empty message.
        var parts = PlayerPrefSettings.GetString(key, null).Split(new char[] { '\n' }, 2);
        // The account achievement id is whatever follows the prefix; for example,
        // "Achievement_42_a7" gives "a7".
        var accountAchievementId = key.Substring(Key(AccountPortal.CurrentAccountID, "").Length);
        Send(parts[0], accountAchievementId, parts.Length > 1 ? parts[1] : string.Empty, icon, (completed) =>
        {
            if (completed && shown != null)
            {
                shown();
            }
            // The next entry starts from this callback, so entries go strictly one after another;
            // a failure moves on and leaves that entry pending.
            RestoreNext(pending, done, icon, shown);
        });
    }

    static void Send(string achievementId, string accountAchievementId, string message, Texture icon, Action<bool> justCompleted)
    {
        string requestToken = Guid.NewGuid().ToString();
        string script = ServerScripts.Core_AchievementComplete;
        string url = ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?token=" + requestToken
            + "&aid=" + AccountPortal.CurrentAccountID + "&abid=" + achievementId + "&aaid=" + accountAchievementId;

        DatabaseHubTransaction transaction = new DatabaseHubTransaction(url, true);
        ResponseBase response = new ResponseBase();
        response.transaction = transaction;
        response.requestToken = requestToken;
        response.script = script;

        transaction.callback = t =>
        {
            bool ok = response.ParseTransaction(t);
            t.Dispose();
            if (!ok)
            {
                // On failure the stored entry stays pending for a later restore.
                justCompleted(false);
                return;
            }
            var balances = response.json.ContainsKey("balances") ? response.json["balances"] as Dictionary<string, object> : null;
            if (balances != null)
            {
                foreach (var balance in balances)
                {
                    // Balances arrive as longs and are narrowed to int.
                    CurrencyHelper.SetCurrentAmount(balance.Key, (int)(long)balance.Value);
                }
                CurrencyWidget.SyncAllWidgets();
            }
            AccountAchievementsTable.Instance.ddbTable.AppendResult(response.json, "ddbItem", true);
            AccountAchievementsTable.Instance.recordedTableVersion = response.ParseStringResult("achievementsVersion");
            AccountAchievementsTable.Instance.SaveCacheFile();
            // Marked done only after the tables and cache are updated.
            PlayerPrefSettings.SetString(Key(AccountPortal.CurrentAccountID, accountAchievementId), Done);

            var dialog = GlobalManager.instance.CreateAchievementCompleteDialogNewUI();
            // justCompleted(true) runs when the dialog is destroyed, through OnDestroy, not when
            // it opens.
            dialog.closed = () => justCompleted(true);
            dialog.messageText.text = message;
            dialog.iconImage.gameObject.SetActive(icon != null);
            dialog.iconImage.texture = icon;
            dialog.rewardsTable.Add(AchievementsTable.Instance.GetRewardsJSON(achievementId));
        };
        DatabaseHubWorker.Enqueue(transaction);
    }

    void Close()
    {
        // Destroying the object triggers OnDestroy, which reports the completion.
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        if (closed != null)
        {
            closed();
            closed = null;
        }
    }
}
