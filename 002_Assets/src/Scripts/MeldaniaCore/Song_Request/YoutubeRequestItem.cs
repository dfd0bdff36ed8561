/*
 * Shows one search-result row and lets the player vote for it or start it. Start calls Refresh,
 * which picks Playable when ProductsTable maps youtubeId to a product id, and otherwise
 * AlreadyVote or Normal from the local vote record. Start runs later than Instantiate, so the
 * fields the creating code sets first are in place. The thumbnail is fetched once, when the row
 * first becomes visible, and a vote moves the row through Voting to whichever state the reply
 * names.
 */
using UnityEngine;

public class YoutubeRequestItem : MonoBehaviour
{
    public string youtubeId;
    public string productId;
    public UITexture thumbnail;
    public UILabel name;
    public UILabel channel;
    public UILabel voteButtonText;
    public UISprite voteButtonSprite;
    public GameObject voteButtonRoot;
    public GameObject playButtonRoot;
    public GameObject alreadyVoteRoot;
    public string imageUrl;
    public GameObject bgImage;
    private State state;
    private bool isShow;
    /// <summary>
    /// Lets FixedUpdate size the labels only once.
    /// </summary>
    private bool init = true;

    private enum State
    {
        Normal,
        JustVote,
        AlreadyVote,
        Voting,
        Playable
    }

    private void Awake()
    {
        voteButtonText.text = Locale.Strings.SongRequest_vote ?? "Vote";
        alreadyVoteRoot.SetActive(false);
        voteButtonRoot.SetActive(false);
    }

    void Start()
    {
        Refresh();
    }

    void OnBecameVisible()
    {
        // isShow stops a second download when the row scrolls out and back into view.
        if (!isShow && !string.IsNullOrEmpty(imageUrl))
        {
            SetImage(imageUrl);
            isShow = true;
        }
    }

    public void SetImage(string url)
    {
        UnityIO.Load(new IOInstruction()
        {
            absoluteUri = url,
            callback = r =>
            {
                // The download may finish after the row is destroyed; Unity's null test then skips
                // the texture assignment.
                if (r.IsDoneSuccess && this != null && gameObject != null)
                {
                    thumbnail.mainTexture = (r.Asset as WWW).textureNonReadable;
                }
            },
        });
    }

    private void Refresh()
    {
        bool alreadyVoted = SongVoting.IsAlreadyVoted(AccountPortal.CurrentAccountID, youtubeId);
        productId = ProductsTable.Instance.GetProductIdByYoutube(youtubeId);
        // A product id wins over a past vote, so a playable song shows its play button even if
        // already voted.
        bool canPlay = productId != null;
        if (canPlay)
        {
            SetState(State.Playable);
        }
        else if (alreadyVoted)
        {
            SetState(State.AlreadyVote);
        }
        else
        {
            SetState(State.Normal);
        }
    }

    public void ClickVote()
    {
        // A pending request blocks a second one, and so does a vote already on record.
        if (state != State.Voting && !SongVoting.IsAlreadyVoted(AccountPortal.CurrentAccountID, youtubeId))
        {
            SetState(State.Voting);
            MeldaniaAnalyticsTagManager.TrackEventSongRequest("vote", name.text + "::" + youtubeId);
            SongVoting.VoteRequest(AccountPortal.CurrentAccountID, youtubeId, CallBack);
        }
    }

    public void ClickPlay()
    {
        PreGameDialog.Show(productId, false, null, false, null, null);
    }

    private void CallBack(SongVotingResult obj)
    {
        // An error returns the row to Normal so the player can retry; a reply with none of the
        // three flags set leaves it in Voting, which keeps ClickVote blocked.
        if (obj.HasError)
        {
            SetState(State.Normal);
        }
        else if (obj.justVoted)
        {
            SetState(State.JustVote);
        }
        else if (obj.alreadyVoted)
        {
            SetState(State.AlreadyVote);
        }
    }

    private void SetState(State state)
    {
        this.state = state;
        switch (state)
        {
            case State.Normal:
                voteButtonText.text = Locale.Strings.SongRequest_vote ?? "Vote";
                voteButtonRoot.SetActive(true);
                thumbnail.color = Color.white;
                voteButtonSprite.color = Color.white;
                alreadyVoteRoot.SetActive(false);
                break;
            case State.JustVote:
                voteButtonRoot.SetActive(false);
                // Voted rows dim the thumbnail to 30% alpha and grey the vote sprite.
                thumbnail.color = new Color(1f, 1f, 1f, 0.3f);
                voteButtonSprite.color = new Color(0.3f, 0.3f, 0.3f);
                alreadyVoteRoot.SetActive(true);
                break;
            case State.AlreadyVote:
                voteButtonRoot.SetActive(false);
                thumbnail.color = new Color(1f, 1f, 1f, 0.3f);
                voteButtonSprite.color = new Color(0.3f, 0.3f, 0.3f);
                alreadyVoteRoot.SetActive(true);
                break;
            case State.Voting:
                voteButtonText.text = Locale.Strings.SongRequest_voting ?? "Voting..";
                voteButtonRoot.SetActive(true);
                thumbnail.color = Color.white;
                voteButtonSprite.color = new Color(0.3f, 0.3f, 0.3f);
                alreadyVoteRoot.SetActive(false);
                break;
            case State.Playable:
                voteButtonRoot.SetActive(false);
                thumbnail.color = Color.white;
                alreadyVoteRoot.SetActive(false);
                // Playable is the only state that activates the play button; no state deactivates
                // it.
                playButtonRoot.SetActive(true);
                break;

            default:
                break;
        }
    }

    void FixedUpdate()
    {
        if (init)
        {
            float scale = bgImage.transform.localScale.x;
            // Both label widths use the name label's x offset: background scale 600 and name x 150
            // give a line width of 450.
            name.lineWidth = (int)(scale - name.gameObject.transform.localPosition.x);
            channel.lineWidth = (int)(scale - name.gameObject.transform.localPosition.x);
            init = false;
        }
    }
}
