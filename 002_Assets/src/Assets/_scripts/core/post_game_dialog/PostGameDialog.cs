/*
 * Runs the results screen shown after a song. Show closes any open dialog, builds a new one and
 * passes the parsed score result to the guardian grid and the player widget. On Start the guardian
 * slots animate first, and the reward grid spins after one second, or after three if any guardian
 * gains exp. On a fail result an F rank with no reward is shown instead, and the header, footer
 * and player exp bar start at once; otherwise they start when the reward step reports done. Close
 * sends any chosen song rating before it destroys the dialog.
 */
using UnityEngine;
using System;

public class PostGameDialog : MonoBehaviour
{
	public static PostGameDialog Instance{ get; private set; }

	public PostGameDialogGuardianInstanceGrid guardianInstanceGrid;
	public PostGameDialogPlayerWidget playerWidget;
	public PostGameDialogRatingWidget ratingWidget;
    public PostGameDialogRewardGrid rewardGrid;
    public UITweener headerAnimation;
    public UITweener footerAnimation;

	private Action onNext;
	public PostGameDialogResultMeta ResultMeta { get; private set; }

	public static PostGameDialog Show(ScoreSubmitResponse scoreSubmitResponse, HitEval hitEval, Action onNext)
	{
		// Only one dialog is kept: an open one is closed and the reference dropped before the new
		// one is created.
		if (Instance != null) {
			Instance.Close ();
			Instance = null;
		}

		Instance = GlobalManager.instance.CreatePostGameDialog ();
		Instance.onNext = onNext;
		Instance.SetResultMeta (PostGameDialogResultMeta.Parse (scoreSubmitResponse, hitEval));
		return Instance;
	}

	private void Awake(){
		DisableGameUICamera ();
	}

	private void Start ()
	{
		StartAnimationFlow ();
	}

	private void StartAnimationFlow()
	{
		guardianInstanceGrid.PlayAnimation ();
		// With no guardian exp change the spin starts 1s after the slots begin. Otherwise it
		// starts after 3s, so the exp bars finish first.
		Invoke ("StartRewardGridAnimation", 1.0f + (guardianInstanceGrid.AnyIsExpState ? 2.0f : 0.0f));

		if (!ResultMeta.isFail) {
			rewardGrid.RequestRewardFromServer ();
		} else {
            rewardGrid.SetFRankNoReward(OnRewardDone);

			headerAnimation.enabled = true;
			footerAnimation.enabled = true;
			playerWidget.PlayAnimation(0.6f);
		}
	}

	private void StartRewardGridAnimation()
	{
		rewardGrid.SchedulePlayAnimation (OnRewardDone);
	}

	private void OnRewardDone()
	{
        headerAnimation.enabled = true;
        footerAnimation.enabled = true;
        playerWidget.PlayAnimation(0.6f);
	}

	private void DialogAnimationCompleted()
	{
		guardianInstanceGrid.DialogAnimationCompleted ();
	}

	public void Close ()
	{
        if (ratingWidget.SelectedItem != null) {
            SongRating.RateRequest(AccountPortal.CurrentAccountID, TheGame.LevelId, TheGame.Lane, TheGame.Difficulty, ratingWidget.SelectedItem.ratingValue, (r) => {
                MeldaniaAnalyticsTagManager.TrackEventRateSong((int)ratingWidget.SelectedItem.ratingValue);
            });
        }
		Destroy (gameObject);
	}

	private void OnDestroy()
	{
		// A newer dialog may already hold Instance, so it is cleared only while it still points
		// here.
		if (Instance == this) {
			Instance = null;
		}
	}

	private void SetResultMeta(PostGameDialogResultMeta resultMeta)
	{
		ResultMeta = resultMeta;
		guardianInstanceGrid.SetResultMeta (resultMeta);
        playerWidget.SetResultMeta (resultMeta);
	}

	private void Next ()
	{
		Close ();
		if (onNext != null) {
			onNext ();
		}
	}

	private void Respin ()
	{
		
	}

	private void DisableGameUICamera()
	{
		var cameras = FindObjectsOfType<Camera> ();
		foreach (var c in cameras) {
			// Matches only cameras that render exactly the "2D UI" layer and nothing else; those
			// are turned off while the dialog is up.
			if (c.cullingMask == (1 << LayerMask.NameToLayer ("2D UI"))) {
				c.gameObject.SetActive (false);
			}
		}
	}
}
