/*
 * Shows one row of the top-vote list with its rank and a vote button. Start calls Refresh, which
 * picks AlreadyVote or Normal from the local vote record for id, a field the list sets right after
 * instantiation. The thumbnail loads once on first visibility, and a vote passes through Voting to
 * the state the reply names. FixedUpdate sizes both labels once from the horizontal gap between
 * the name label and pinTransform.
 */
using UnityEngine;

public class YoutubeTopVoteItem : MonoBehaviour
{
    public string id;
    public UITexture thumbnail;
    public UILabel name;
    public UILabel channel;
    public UILabel voteButtonText;
    public UISprite voteButtonSprite;
    public GameObject voteButtonRoot;
    public GameObject alreadyVoteRoot;
    public UILabel rank;
    public UISprite bg;
    public string imageUrl;
    public Transform pinTransform;
    private State state;
    private bool isShow;
    /// <summary>
    /// Cleared after the first FixedUpdate so label widths are computed once.
    /// </summary>
    private bool init = true;

    private enum State
    {
        Normal,
        JustVote,
        AlreadyVote,
        Voting,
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
        // isShow prevents repeat downloads when the row re-enters view.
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
                // Skips the assignment when the row was destroyed before the download finished.
                if (r.IsDoneSuccess && this != null && gameObject != null)
                {
                    thumbnail.mainTexture = (r.Asset as WWW).textureNonReadable;
                }
            },
        });
    }

    private void Refresh()
    {
        bool alreadyVoted = SongVoting.IsAlreadyVoted(AccountPortal.CurrentAccountID, id);
        if (alreadyVoted)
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
        // A request is blocked while Voting and once a vote is on record.
        if (state != State.Voting && !SongVoting.IsAlreadyVoted(AccountPortal.CurrentAccountID, id))
        {
            SetState(State.Voting);
            SongVoting.VoteRequest(AccountPortal.CurrentAccountID, id, CallBack);
        }
    }

    private void CallBack(SongVotingResult obj)
    {
        // An error re-enables voting; a reply without justVoted or alreadyVoted leaves the row in
        // Voting.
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
                voteButtonSprite.color = Color.white;
                alreadyVoteRoot.SetActive(false);
                break;
            case State.JustVote:
                voteButtonRoot.SetActive(false);
                voteButtonSprite.color = new Color(0.3f, 0.3f, 0.3f);
                alreadyVoteRoot.SetActive(true);
                break;
            case State.AlreadyVote:
                voteButtonRoot.SetActive(false);
                voteButtonSprite.color = new Color(0.3f, 0.3f, 0.3f);
                alreadyVoteRoot.SetActive(true);
                break;
            case State.Voting:
                voteButtonText.text = Locale.Strings.SongRequest_voting ?? "Voting..";
                voteButtonRoot.SetActive(true);
                voteButtonSprite.color = new Color(0.3f, 0.3f, 0.3f);
                alreadyVoteRoot.SetActive(false);
                break;
            default:
                break;
        }
    }

    void FixedUpdate()
    {
        if (init)
        {
            // Only x coordinates count, so the width is the horizontal gap: name at x 120 and pin
            // at x 520 give 400 for both labels.
            var raw =
                Mathf.Abs(Vector2.Distance(new Vector2(name.gameObject.transform.localPosition.x, 0),
                    new Vector2(pinTransform.localPosition.x, 0)));
            var needScale = (int) raw;
            name.lineWidth = needScale;
            channel.lineWidth = needScale;
            init = false;
        }
    }
}
