/*
 * Fetches and displays a ranked list of the most-voted songs. Load queues a DatabaseHubTransaction
 * for the top-vote server script and hands its callback the parsed TopVoteResponse, or null when
 * parsing fails. Show makes the list visible, resets its scroll and loads only on its first call.
 * TopVoteCallBack builds a header and one ranked row per entry, then calls Show again to lay them
 * out. IsNoResult is set when nothing could be shown, and the request screen reads it to decide
 * what back does.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopVoteResponse : ResponseBase
{
    /// <summary>
    /// Filled by CustomParse from the raw JSON of the reply.
    /// </summary>
    public TopVoteResult result;

    protected override void CustomParse()
    {
        result = JsonUtility.FromJson<TopVoteResult>(jsonString);
    }
}

public class YoutubeTopVote : MonoBehaviour
{

    public GameObject topVoteItemPrefab;
    public GameObject topVoteRoot;
    public GameObject topVoteDragCamera;
    public GameObject topVoteHeader;
    public GameObject topVoteNoResult;
    public GameObject topVoteLoading;
    public UIGrid grid;
    public Transform content;
    public BoxCollider contentCollider;
    private SpringPosition spring;
    private bool loaded;
    /// <summary>
    /// Static, so it holds the latest request from any instance; the completion callback resets it
    /// to null.
    /// </summary>
    private static DatabaseHubTransaction currentTransaction;
    private bool loadOnce;
    private List<YoutubeTopVoteItem> topVoteItems = new List<YoutubeTopVoteItem>();
    public bool IsNoResult { get; private set; }

    public DatabaseHubTransaction Load(System.Action<TopVoteResponse> callback)
    {
        var requestToken = System.Guid.NewGuid().ToString();
        var script = ServerScripts.Core_SongTopVoteRequest;
        // The URL is the first resolved endpoint, a slash, then the script name.
        var url = ServerSettings.ResolvedServerEndPoint[0] + "/" + script;
        DatabaseHubTransaction checkinTransaction = new DatabaseHubTransaction(url, true, null);
        TopVoteResponse response = new TopVoteResponse();
        response.transaction = checkinTransaction;
        response.requestToken = requestToken;
        response.script = script;
        checkinTransaction.callback = t =>
        {
            // References are cleared before the callback runs, and the transaction is disposed
            // after it returns.
            checkinTransaction = null;
            currentTransaction = null;
            if (response.ParseTransaction(t))
            {
                callback.Invoke(response);
            }
            else
            {
                callback.Invoke(null);
            }
            t.Dispose();
        };
        currentTransaction = checkinTransaction;
        DatabaseHubWorker.Enqueue(checkinTransaction);
        return checkinTransaction;
    }

    public void Show()
    {
        topVoteRoot.SetActive(true);
        if (spring == null)
        {
            spring =topVoteDragCamera.gameObject.GetComponent<SpringPosition>();
        }
        if (spring != null)
        {
            // Disabling the spring keeps it from pulling the drag camera away from the position
            // set next.
            spring.enabled = false;
        }
        topVoteDragCamera.transform.localPosition = new Vector3(0f, -80f, 0f);
        // Only the first Show loads; later calls re-show and re-lay out the rows already built.
        if (!loadOnce)
        {
            Load(TopVoteCallBack);
            loadOnce = true;
        }
        grid.Reposition();
        CalculateBound();
    }

    private void CalculateBound()
    {
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(content);
        Vector3 center = b.center;
        center.z = -1f;
        contentCollider.center = center;
        contentCollider.size = b.size;
    }

    public void Hide()
    {
        topVoteRoot.SetActive(false);
    }

    void TopVoteCallBack(TopVoteResponse response)
    {
        // A reply arriving after this component is destroyed is ignored, since Unity reports it as
        // null.
        if (this == null)
        {
            return;
        }
        topVoteLoading.SetActive(false);
        if (response != null && response.ok)
        {
            bool isSetHeader = false;
            string jsonString = response.jsonString;
            if (!string.IsNullOrEmpty(jsonString))
            {
                TopVoteResult topVoteResult = JsonUtility.FromJson<TopVoteResult>(jsonString);
                int rank = 1;
                // The header is created once, just before the first entry, so an empty verify list
                // yields no header and ends in the no-result branch below.
                foreach (TopVoteData resultItem in topVoteResult.verify)
                {
                    if (!isSetHeader)
                    {
                        GameObject headerItemGo = Instantiate(topVoteHeader);
                        headerItemGo.transform.SetParent(content, false);
                        headerItemGo.transform.localPosition = Vector3.zero;
                        headerItemGo.SetActive(true);
                        isSetHeader = true;
                    }
                    GameObject itemGo = Instantiate(topVoteItemPrefab);
                    YoutubeTopVoteItem itemScript = itemGo.GetComponent<YoutubeTopVoteItem>();
                    itemScript.name.text = resultItem.Title ?? "No Title Name";
                    itemScript.channel.text = resultItem.Channel ?? "No Channel Name";
                    itemScript.id = resultItem.YoutubeId ?? string.Empty;
                    itemScript.imageUrl = resultItem.Thumbnail;
                    itemScript.rank.text = rank + string.Empty;
                    // Odd ranks get a white background at 15% alpha and even ranks a transparent
                    // one: rank 1 striped, 2 clear, 3 striped.
                    itemScript.bg.color = rank % 2 != 0 ?  new Color(1,1,1, 0.15f) : new Color(1, 1, 1, 0);
                    itemGo.transform.SetParent(content, false);
                    itemGo.transform.localPosition = Vector3.zero;
                    grid.Reposition();
                    topVoteItems.Add(itemScript);
                    rank++;
                }
                loaded = true;
                // loadOnce is already true, so this Show only repositions the grid and refits the
                // collider around the new rows.
                Show();
            }
            // Also reached when jsonString is empty, since the header flag stays false.
            if (!isSetHeader)
            {
                IsNoResult = true;
                topVoteNoResult.SetActive(true);
            }
        }
        else
        {
            IsNoResult = true;
            topVoteNoResult.SetActive(true);
        }
    }

    private void ClearContent()
    {
        topVoteItems.Clear();
        topVoteItems = new List<YoutubeTopVoteItem>();
        foreach (Transform allGameObject in content.gameObject.GetComponentInChildren<Transform>())
        {
            if (allGameObject.gameObject != content.gameObject)
            {
                Destroy(allGameObject.gameObject);
            }
        }
    }
}
