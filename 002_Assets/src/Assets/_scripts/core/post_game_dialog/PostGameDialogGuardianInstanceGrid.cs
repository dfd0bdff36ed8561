/*
 * Fills the results row of guardian slots and the egg slot from a result, then reveals them. Awake
 * finds the slots among child objects and disables their parent tweens, so PlayAnimation can later
 * start them together.
 */
using UnityEngine;

public class PostGameDialogGuardianInstanceGrid : MonoBehaviour
{
	private PostGameDialogGuardianInstanceItem[] guardianSlots;
	private PostGameDialogEggItem eggSlot;
	private PostGameDialogResultMeta resultMeta;

    public PostGameDialogEvoleAnimation evoleAnimation;

	private void Awake()
	{
		guardianSlots = gameObject.GetComponentsInChildren<PostGameDialogGuardianInstanceItem> ();
		for (int i = 0; i < guardianSlots.Length; i++) {
			guardianSlots [i].GetComponentInParent<UITweener> ().enabled = false;
		}
		eggSlot = gameObject.GetComponentInChildren<PostGameDialogEggItem> ();
	}

	public void SetResultMeta(PostGameDialogResultMeta resultMeta)
	{
		this.resultMeta = resultMeta;
		for (int i = 0; i < guardianSlots.Length; i++) {
			// A slot gets the guardian at the same index. It is emptied when there are too few
			// guardians or when that guardian is the one hatched from the egg.
			if (resultMeta.guardianInstances != null && 
				resultMeta.guardianInstances.Length > i && 
				// Exclueds the guardian instance of which an egg of it is being hatched.
				resultMeta.guardianInstances [i].guardianInstanceId != resultMeta.egg.hatchedGuardianInstanceId) 
				
            {
				guardianSlots [i].SetResultMeta (resultMeta.guardianInstances [i],false);
                
			} else {
				guardianSlots [i].SetEmpty ();
			}
		}

		if (resultMeta.egg.isHatching) {
			eggSlot.SetEgg (resultMeta.egg);
		} else {
			eggSlot.SetEmpty ();
		}
	}

	public void DialogAnimationCompleted()
	{
    }

	public void PlayAnimation()
	{
		for (int i = 0; i < guardianSlots.Length; i++) {
			guardianSlots [i].GetComponentInParent<UITweener> ().enabled = true;
		}
	}

	/// <summary>
	/// The dialog reads this to wait two extra seconds before the reward spin whenever any guardian
	/// exp bar will move.
	/// </summary>
	public bool AnyIsExpState
	{
		get { 
			for (int i = 0; i < guardianSlots.Length; i++) {
				if (guardianSlots [i].HasExpAnimation) {
					return true;
				}
			}
			return false;
		}
	}
}
