/*
 * StartStream sets the product and interval and zeroes the countdown, so the first request goes
 * out on the next Update. Update keeps at most one request in flight and, between requests, counts
 * down interval seconds. The reply callback clears the transaction, writes the count to the label
 * and toggles the auto-hide root. OnDestroy aborts a request that is still pending.
 */
using UnityEngine;

// How many players are in a song right now (core/lvct), asked again every few seconds.
public class LiveCountStreamer : MonoBehaviour
{
    string productId;
    float interval;
    UILabel label;
    GameObject autoHide;
    float countDown;
    DatabaseHubTransaction transaction;

    public void StartStream(string productId, float interval, UILabel label)
    {
        this.productId = productId;
        this.interval = interval;
        this.label = label;
        countDown = 0f;
    }

    // The root shows only while someone plays.
    public void SetAutoHide(GameObject root)
    {
        autoHide = root;
    }

    void Update()
    {
        // Nothing is sent before StartStream, and the countdown is frozen while a request is
        // pending. The full interval therefore runs after each reply.
        if (productId == null || transaction != null)
        {
            return;
        }
        countDown -= Time.deltaTime;
        if (countDown > 0f)
        {
            return;
        }
        countDown = interval;
        string requestToken = System.Guid.NewGuid().ToString();
        string script = ServerScripts.Core_LiveCount;
        transaction = new DatabaseHubTransaction(ServerSettings.ResolvedServerEndPoint[0] + "/" + script + "?token=" + requestToken + "&aid=" + AccountPortal.CurrentAccountID + "&pid=" + productId);
        ResponseBase response = new ResponseBase();
        response.transaction = transaction;
        response.requestToken = requestToken;
        response.script = script;
        transaction.callback = t =>
        {
            transaction = null;
            // The this != null check covers the component being destroyed before the reply
            // arrives. A failed parse or a not-ok response leaves the label as it was.
            if (this != null && response.ParseTransaction(t) && response.ok)
            {
                // A missing count reads as 0, which also hides the auto-hide root.
                int count = response.ParseIntResult("count", 0);
                label.text = count.ToString("n0");
                if (autoHide != null)
                {
                    autoHide.SetActive(count > 0);
                }
            }
            // The transaction is disposed whether or not the reply was used.
            t.Dispose();
        };
        DatabaseHubWorker.Enqueue(transaction);
    }

    void OnDestroy()
    {
        if (transaction != null)
        {
            transaction.Abort();
        }
    }
}
