/*
 * Loads a guardian model from its asset bundle, parents it under this object and drives its
 * Animator between idle, happy and sad poses. SetGuardianId destroys any current model and
 * requests the bundle. The model, its sound and its Animator exist only once that request's
 * callback fires, so the Animate and PlaySound calls do nothing until then. AnimateHappy and
 * AnimateSad set a pose after an optional delay and restart a 1.5 second countdown that Update
 * runs. When the countdown passes zero, the pose returns to idle unless it was made permanent.
 */
using UnityEngine;

public class GuardianRenderer : MonoBehaviour
{
	public GameObject GuardianObject
	{
		get;
		private set;
	}
	
	public string GuardianId
	{
		get;
		private set;
	}
	
	private AssetBundle GuardianBundle;
	private RuntimeAnimatorController AnimController;
	
	public GuardianSlotState GuardianSlot;
	public bool turnOffAnimate;
	public string layerName;
	
	private Animator GuardianAnimator;
	private AudioClip GuardianSFX;

	private float DelayAnimate = 1.5f;
	private float DelayStartAnimate = 0f;
	private bool isAnimate = false;
	private bool isPermanentAnimate = false;
	
	/// <summary>
	/// Clears the old model first, so an empty or null id leaves this renderer blank; the id is
	/// stored either way and AssetName reflects it.
	/// </summary>
	public void SetGuardianId(string guardianId)
	{
		if(GuardianObject != null)
		{
			Destroy(GuardianObject);
			GuardianObject = null;
		}
		
		GuardianId = guardianId;
		if(string.IsNullOrEmpty(guardianId)) return;
		
		GuardianAssetHelper.GetGuardianAssetBundle(guardianId, delegate(AssetBundle result) {
			if(result != null)
			{
				InstantiateGuardian(result);
			}
		});
	}
	
	public string AssetName
	{
		get {
			return "guardian_" + GuardianId;
		}
	}
	
	private void InstantiateGuardian(AssetBundle guardianBundle)
	{
		if(guardianBundle == null) return;

		// The prefab and the sound are looked up from the same id: id 7 loads "guardian_7" here
		// and "sfx_guardian_7" below.
		GuardianObject = Instantiate(guardianBundle.LoadAsset(AssetName) as GameObject);
		GuardianObject.layer = LayerMask.NameToLayer(layerName);
		// GetComponentsInChildren includes the root, so every object in the model ends up on
		// layerName.
		foreach(Transform childTransform in GuardianObject.GetComponentsInChildren<Transform>()) {
			childTransform.gameObject.layer = LayerMask.NameToLayer(layerName);
		}

		GuardianObject.transform.parent = gameObject.transform;
		GuardianObject.transform.localPosition = new Vector3(0f, 0f, -1f);
		GuardianObject.transform.localRotation = new Quaternion(0f, 180f, 0f, 0f);
		GuardianObject.transform.localScale = Vector3.one;
		
		GuardianSFX = guardianBundle.LoadAsset("sfx_" + AssetName) as AudioClip;
		GuardianAnimator = GuardianObject.GetComponentInChildren<Animator>();
		
		if(GuardianAnimator != null)
		{
			GuardianAnimator.enabled = true;
		}

		if(turnOffAnimate)
		{
			GuardianAnimator.enabled = false;
		}
	}

	/// <summary>
	/// DelayAnimate counts down until it drops below zero and then stops changing; the return to
	/// idle fires once per Animate call because isAnimate is cleared. Example: AnimateHappy(false,
	/// 0.2f) sets happy at 0.2 s and idle at about 1.5 s, so the pose lasts about 1.3 s.
	/// </summary>
	void Update()
	{
		if(GuardianObject != null)
		{
			if (DelayAnimate < 0f && isAnimate && !isPermanentAnimate)
			{
				AnimateIdle();
				isAnimate = false;
			}
			else if (DelayAnimate >= 0f)
			{
				DelayAnimate -= Time.deltaTime;
			}
		}
	}

	private void DoHappy()
	{
		GuardianAnimator.SetBool("isIdle", false);
		GuardianAnimator.SetBool("isSad", false);
		GuardianAnimator.SetBool("isHappy", true);
	}

	private void DoSad()
	{
		GuardianAnimator.SetBool("isIdle", false);
		GuardianAnimator.SetBool("isSad", true);
		GuardianAnimator.SetBool("isHappy", false);
	}

	public void AnimateHappy(bool permanentAnimate = false, float delayStartAnimate = 0f)
	{
		if(!turnOffAnimate)
		{
			if(GuardianObject != null)
			{
				DelayAnimate = 1.5f;
				isAnimate = true;
				isPermanentAnimate = permanentAnimate;
				// Invoke finds the method by its name string, so renaming DoHappy or DoSad breaks
				// this call.
				Invoke("DoHappy", delayStartAnimate);
			}
		}
	}
	
	public void AnimateSad(bool permanentAnimate = false, float delayStartAnimate = 0f)
	{
		if(!turnOffAnimate)
		{
			if(GuardianObject != null)
			{
				DelayAnimate = 1.5f;
				isAnimate = true;
				isPermanentAnimate = permanentAnimate;
				Invoke("DoSad", delayStartAnimate);
			}
		}
	}
	
	public void AnimateIdle()
	{
		if(!turnOffAnimate)
		{
			if(GuardianObject != null)
			{
				GuardianAnimator.SetBool("isIdle", true);
				GuardianAnimator.SetBool("isSad", false);
				GuardianAnimator.SetBool("isHappy", false);
			}
		}
	}
	
	public void PlaySound()
	{
		if(GuardianObject != null)
		{
			if(GuardianSFX != null)
			{
				GlobalManager.PlaySFX(GuardianSFX);
			}
		}
	}
}
