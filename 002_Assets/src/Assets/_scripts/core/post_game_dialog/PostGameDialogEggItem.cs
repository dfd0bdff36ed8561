/*
 * Shows the egg being hatched in the results grid, with an exp bar that counts toward hatching and
 * starts filling 1.6s after the egg is set.
 */
using UnityEngine;

public class PostGameDialogEggItem : MonoBehaviour
{
	public GuardianEggWidget guardianEggWidget;
	public PostGameDialogExpBar expBar;
	public UILabel name;
	private PostGameDialogResultMetaEgg eggMeta;

	private void Awake()
	{
		SetEmpty ();
	}

	public void SetEmpty()
	{
		guardianEggWidget.gameObject.SetActive (false);
		expBar.gameObject.SetActive (false);
		name.gameObject.SetActive (false);
	}

	public void SetEgg(PostGameDialogResultMetaEgg eggMeta)
	{
		this.eggMeta = eggMeta;

		guardianEggWidget.gameObject.SetActive (true);
		guardianEggWidget.Set (GuardianEgg.Get (eggMeta.hatchingEggType));

		expBar.gameObject.SetActive (true);
		// Level curve with a max of 2: the egg stays at level 1 until exp reaches hatchExp.
		// Example: with hatchExp 100, exp 50 gives level 1 at 50%, and exp 100 gives level 2,
		// shown as a full bar reading Max.
		expBar.Setup (eggMeta.eggOldExp, eggMeta.eggNewExp, (exp) => {
			return 1 + exp / eggMeta.hatchExp;
		}, (level) => {
			if (level <= 0) {
				return 0;
			}
			return eggMeta.hatchExp;
		}, (level) => {
			if (level <= 0) {
				return 0;
			}
			return eggMeta.hatchExp * (level - 1);
		}, 2, "Exp ", "0%", "Max");

		Invoke ("PlayAnimation", 1.6f);
	}

	private void PlayAnimation()
	{
		expBar.PlayAnimation (1.2f);
	}

	/// <summary>
	/// True when the egg gained exp in this game.
	/// </summary>
	public bool HasExpAnimation {
		get { return eggMeta.eggOldExp != eggMeta.eggNewExp; }
	}
}
