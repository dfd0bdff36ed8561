/*
 * Shows the current account's name, its Facebook profile picture and a player exp bar. The bar's
 * level curve comes from ExpCalculator, with a max level of 500. The dialog calls SetResultMeta
 * first, then PlayAnimation with a delay once the rewards are done.
 */
using UnityEngine;

public class PostGameDialogPlayerWidget : MonoBehaviour
{
	public UITexture profilePicture;
	public PostGameDialogExpBar expBar;
	public UILabel name;

	private FileManagerTransaction profilePic;

	void Start ()
	{
		var facebookId = AccountPortal.CurrentAccountConnectedFacebookID;
		if (!string.IsNullOrEmpty (facebookId) && AccountPortal.HasCurrentAccountID) {
			profilePic = Download.FacebookProfilePicture (facebookId, false, true, false, (t) => {
				if (!t.HasError) {
					profilePicture.mainTexture = t.www_downloadFile.textureNonReadable;
				}
				t.Dispose ();
				// Clearing the reference marks the download finished, so OnDestroy aborts only a
				// transaction still in flight.
				profilePic = null;
			});
		}
		name.text = ClientSettings.GetCurrentAccountDisplayName ();
	}

	private void OnDestroy()
	{
		if (profilePic != null) {
			profilePic.Abort ();
		}
	}

	public void SetResultMeta(PostGameDialogResultMeta resultMeta)
	{
		expBar.Setup (resultMeta.player.playerOldExp, resultMeta.player.playerNewExp, (exp) => {
			return ExpCalculator.GetCurrentLevel (exp);
		}, (level) => {
			if (level <= 0) {
				return 0;
			}
			// A level's span is the gap between where the next level starts and where this level
			// starts.
			return ExpCalculator.GetMinExpForLevel (level + 1) - ExpCalculator.GetMinExpForLevel (level);
		}, (level) => {
			if (level <= 0) {
				return 0;
			}
			return ExpCalculator.GetMinExpForLevel (level);
		}, 500, "Lv 0 ", "0%", "Max");
	}

	public void PlayAnimation(float delay)
	{
		Invoke ("PlayAnimation", delay);
	}

	private void PlayAnimation()
	{
		expBar.PlayAnimation (0.6f);
	}
}
