/*
 * On Start, fills up to three guardian renderers from the cached guardian order of the last
 * selected theme, and shows the incubating egg if that theme has one. It also passes happy, sad
 * and idle calls on to all three renderers. Slots that were never filled hold no model, so the
 * animation calls on them do nothing.
 */
using UnityEngine;

public class GuardiansGameplayManager : MonoBehaviour
{
	public Camera GuardianCamera;
	public GuardianRenderer GuardianA;
	public GuardianRenderer GuardianB;
	public GuardianRenderer GuardianC;
	public GuardianEggWidget GuardianEgg;
	
	void Start()
	{
		SetupGuardians();
	}
	
	private void SetupGuardians()
	{
		string[] guardianInstanceIds = GuardianOrderCache.Get(UserTheme.LastSelectedTheme, true);
		if(Theme.Get(UserTheme.LastSelectedTheme).IsIncubating)
		{
			Theme theme = Theme.Get(UserTheme.LastSelectedTheme);
			GuardianEgg.Set(theme.IncubatingEgg.Value);
			GuardianEgg.gameObject.SetActive(true);

			foreach(Transform childTransform in GuardianEgg.gameObject.GetComponentsInChildren<Transform>()) {
				childTransform.gameObject.layer = LayerMask.NameToLayer("Water");
			}
		}
		
		// loop counts only non-empty ids, so the first three filled entries go to A, B and C in
		// order. With ids ["", "p", "q"], p goes to A and q to B, and any entries past the third
		// filled one are ignored.
		if(guardianInstanceIds.Length > 0)
		{
			int loop = 0;
			for(int i = 0; i < guardianInstanceIds.Length; i++)
			{
				if(!string.IsNullOrEmpty(guardianInstanceIds[i]))
				{
					GuardianInstance guardianInstance = GuardianInstance.Get(guardianInstanceIds[i]);
					switch(loop)
					{
						case 0:
							GuardianA.SetGuardianId(guardianInstance.GuardianId);
							GuardianA.gameObject.SetActive(true);
							break;
						case 1:
							GuardianB.SetGuardianId(guardianInstance.GuardianId);
							GuardianB.gameObject.SetActive(true);
							break;
						case 2:
							GuardianC.SetGuardianId(guardianInstance.GuardianId);
							GuardianC.gameObject.SetActive(true);
							break;
					}
					
					loop ++;
				}
			}
		}
	}
	
	public void ShowCamera()
	{
		if(GuardianCamera != null)
		{
			GuardianCamera.enabled = true;
		}
	}
	
	public void HideCamera()
	{
		if(GuardianCamera != null)
		{
			GuardianCamera.enabled = false;
		}
	}
	
	public void AnimateHappy(bool permanentAnimate = false)
	{
		GuardianA.AnimateHappy(permanentAnimate, 0f);
		// Staggers the start by 0.1 s per slot so the three guardians react one after another.
		GuardianB.AnimateHappy(permanentAnimate, 0.1f);
		GuardianC.AnimateHappy(permanentAnimate, 0.2f);
	}
	
	public void AnimateSad(bool permanentAnimate = false)
	{
		GuardianA.AnimateSad(permanentAnimate, 0f);
		GuardianB.AnimateSad(permanentAnimate, 0.1f);
		GuardianC.AnimateSad(permanentAnimate, 0.2f);
	}
	
	public void AnimateIdle(bool permanentAnimate = false)
	{
		GuardianA.AnimateIdle();
		GuardianB.AnimateIdle();
		GuardianC.AnimateIdle();
	}
}
