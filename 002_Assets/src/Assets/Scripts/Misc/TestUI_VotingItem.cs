/*
 * One row of the test voting list. It shows a title, a channel, a thumbnail and a vote button, and
 * sends a vote for its video id through SongVoting. The button state comes from the local vote
 * cache after the thumbnail loads and after a vote reply.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TestUI_VotingItem : MonoBehaviour {
    public Text name;
    public Text channal;
    public RawImage image;
    public string id;

    public Button voteButton;
    public Text voteButtonText;

    public void SetImage(string url)
    {
        // The button is refreshed only when the thumbnail load succeeds; a failed load leaves it
        // unchanged.
        UnityIO.Load(new IOInstruction() { absoluteUri = url, callback = (r) => 
        { 
            if (r.IsDoneSuccess)
            {
                image.texture = (r.Asset as WWW).textureNonReadable as Texture;
                Refresh();
            }
        } });
    }

    void Refresh()
    {
        var isAlready = SongVoting.IsAlreadyVoted(AccountPortal.CurrentAccountID, id);
        SetVoteButton(!isAlready);
    }

    public void ClickVote()
    {
        // The check uses the device-wide cache, so an id voted by any account here counts as
        // already voted.
        if (!SongVoting.IsAlreadyVoted(AccountPortal.CurrentAccountID, id))
        {
            // The label changes while the request is pending; SetVoteButton replaces it when a
            // successful reply arrives.
            voteButtonText.text = "▬";
            SongVoting.VoteRequest(AccountPortal.CurrentAccountID, id, new Action<SongVotingResult>(CallBack));
        }
    }

    void CallBack(SongVotingResult obj)
    {
        // Both successful outcomes disable the button; an error reply changes nothing.
        if (obj.HasError)
        {
         
        }
        else if(obj.alreadyVoted)
        {
            SetVoteButton(false);
        }
        else
        {
            SetVoteButton(false);
        }
    }
    
    /// <summary>
    /// The label follows interactable: true shows the vote prompt, false shows the already-voted
    /// text.
    /// </summary>
    void SetVoteButton(bool value)
    {
        voteButton.interactable = value;
        if (voteButton.interactable)
        {
            voteButtonText.text = "Vote";
        }
        else
        {
            voteButtonText.text = "Already Vote";
        }
    }
}
