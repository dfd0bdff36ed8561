/*
 * Fetches the random reward for the finished game and shows it as a row of items that a spinner
 * lands on. Two conditions must both hold before the spin starts. The server reply, or the F-rank
 * case, sets rewardingDone, and the dialog's SchedulePlayAnimation sets animationScheduled. Update
 * starts the spin once both are set, in whichever order they arrive. A failed request shows a
 * recover button that repeats the request.
 */
using System.Collections.Generic;
using UnityEngine;

public class PostGameDialogRewardGrid : MonoBehaviour
{
    public PostGameDialogRewardItem itemPrefab;
    public UIGrid itemsGrid;
    public UITweener entranceAnimation;
    public GameObject recoverButton;
    public GameObject loading;
	public GameObject F;
    public PostGameDialogRewardGridSpinAnimator spinAnimator;

    private DatabaseHubTransaction randomRewardTransaction;
	private bool isF;
    private bool animationScheduled = false;
    private bool animationStarted = false;
    private System.Action rewardAnimationDone;
    private int rewardReceivedIndex = 0;
    private bool rewardingDone = false;
    private readonly List<PostGameDialogRewardItem> items = new List<PostGameDialogRewardItem>();
    private PostGameDialogRewardItem received;

	void Awake()
    {
        recoverButton.SetActive(false);
		F.SetActive (false);
        loading.SetActive(false);
        entranceAnimation.enabled = false;
    }

	/// <summary>
	/// An F rank has no reward to fetch, so it is marked done at once and the callback is kept for
	/// OnFlyIn.
	/// </summary>
	public void SetFRankNoReward(System.Action rewardAnimationDone)
	{
		isF = true;
		F.SetActive (true);
        rewardingDone = true;
        this.rewardAnimationDone = rewardAnimationDone;
	}

	private void OnFlyIn()
	{
		if (isF) {
			rewardAnimationDone ();
			rewardAnimationDone = null;
		}
	}

    public void RequestRewardFromServer()
    {
        loading.SetActive(true);

        // Every spin field of the request takes its default value.
        var spinRequestMeta = default(RandomRewardSpinRequestMeta);
        randomRewardTransaction = RandomReward.Spin(
		    spinRequestMeta.spinIndex,
            spinRequestMeta.currency,
            spinRequestMeta.value,
            TheGame.IsThapsterMode,
            AccountPortal.CurrentAccountID,
            AccountPortal.CurrentAccountConnectedFacebookID,
            TheGame.LevelId,
            TheGame.PlayRequestId,
            TheGame.Mode,
            TheGame.Difficulty,
            (r) => {
            if (r.ok) {
                RewardReceived(r.randomReward);
            } else {
                RewardReceived(null);
            }
        });
    }

    public void SchedulePlayAnimation(System.Action rewardAnimationDone)
    {
        this.rewardAnimationDone = rewardAnimationDone;
        animationScheduled = true;
    }

    public void RewardReceived(RandomRewardSet rewardSet)
    {
        loading.SetActive(false);
        rewardingDone = true;
        rewardReceivedIndex++;

        // Old items are destroyed at once rather than at frame end, so Reposition below lays out
        // only the new set after a retry.
        foreach (var i in items) {
            DestroyImmediate(i.gameObject);
        }
        items.Clear();

        if (rewardSet != null)
        {
            for (int i = 0; i < rewardSet.Count; i++)
            {
                PostGameDialogRewardItem ins = Instantiate<PostGameDialogRewardItem>(itemPrefab);
                // Zero-padded names such as 00 and 01 keep the children in index order when they
                // are sorted by name.
                ins.name = i.ToString("00");
                ins.gameObject.transform.SetParent(gameObject.transform, false);
                ins.SetReward(rewardSet.Entries[i]);
                ins.SetSpinHighlight(false);
                ins.SetReceived(false);
                // The entry flagged as got becomes the spin target; if several entries are
                // flagged, the last one wins.
                if (rewardSet.Entries[i].get) {
                    received = ins;
                }
                items.Add(ins);

                if (rewardSet.Entries[i].get)
                {
                    // Reports the received entry to analytics by kind: coins, theme fragments,
                    // stardust and eggs. For a theme fragment, the name part after the underscore
                    // is looked up in the products table.
                    if (rewardSet.Entries[i].conversionAttribute.ToString() == "ThapCoin")
                    {
                        MeldaniaAnalyticsTagManager.TrackEventRandomReward("received", "coin", rewardSet.Entries[i].value);
                    }
                    else if (rewardSet.Entries[i].conversionAttribute.ToString().StartsWith("TF_"))
                    {
                        MeldaniaAnalyticsTagManager.TrackEventRandomReward("received", "theme fragment " + ProductsTable.Instance.GetName(rewardSet.Entries[i].conversionAttribute.ToString().Split('_')[1]), rewardSet.Entries[i].value);
                        MeldaniaAnalyticsTagManager.TrackEventRandomRewardGuardian(ProductsTable.Instance.GetName(rewardSet.Entries[i].conversionAttribute.ToString().Split('_')[1]), rewardSet.Entries[i].value);
                    }
                    else if (rewardSet.Entries[i].conversionAttribute.ToString() == ConversionKey.Stardust.ToString())
                    {
                        MeldaniaAnalyticsTagManager.TrackEventStardust("received", "random reward", rewardSet.Entries[i].value);
                    }
                    else if (rewardSet.Entries[i].conversionAttribute.ToString() == ConversionKey.Egg.ToString())
                    {
                        MeldaniaAnalyticsTagManager.TrackEventEgg("random reward", GuardianEgg.Get((int)rewardSet.Entries[i].conversionAttribute.triggers).Name, rewardSet.Entries[i].value);
                    }
                }
            }

            itemsGrid.Reposition();
        }
        else {
            // With no reward set the spin must not start, so rewardingDone stays cleared until a
            // retry succeeds.
            rewardingDone = false;
            recoverButton.SetActive(true);
        }
    }

    private void Update()
    {
        // animationStarted keeps the spin from starting twice. If received is null or items is
        // empty, the spinner calls the done callback at once.
        if (!animationStarted && rewardingDone && animationScheduled)
        {
            entranceAnimation.enabled = true;
            animationStarted = true;
            spinAnimator.Animate(items, received, 0.5f, rewardAnimationDone);
        }
    }

    private void Recover()
    {
        recoverButton.SetActive(false);
        RequestRewardFromServer();
    }
}
