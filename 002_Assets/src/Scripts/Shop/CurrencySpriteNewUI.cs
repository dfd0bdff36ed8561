/*
 * Shows a currency icon or, for theme fragments, a product icon inside a rarity frame. The public
 * Set overloads switch between the two looks by toggling which child objects are active. For plain
 * currencies, they hand sprite selection to EasyShopHelper. Awake fixes the placement of three
 * trigger roots and applies the inspector's start currency and trigger, unless a Set call has
 * already run. The isset flag records that a Set has run, so Awake does not overwrite its result.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class CurrencySpriteNewUI : MonoBehaviour
{
	public UI.Image	refSprite;
	public UI.Text 	refTrigger;
	public ProductIconNewUI refProductIcon;
	public UI.Image refProductFrame;
	
	public ConversionKey startCurrency;
	public int startTrigger;
	public GameObject autoMarvelousTriggerRoot;
	public GameObject autoPerfectTriggerRoot;
	public GameObject antiMissTriggerRoot;

	
	bool isset;

	public ConversionKey Currency { get; private set; }
	public int? Trigger { get; private set; }
	public int? Trigger2 { get; private set; }
	
	
	void Awake()
	{
		if (transform.parent != null && gameObject.layer != transform.parent.gameObject.layer)
		{
			gameObject.layer = transform.parent.gameObject.layer;
		}
		
		// Every Awake resets the three trigger roots to the same hard-coded local position and
		// rotation, discarding any layout made in the scene.
		autoMarvelousTriggerRoot.transform.localPosition = new Vector3( 36.8f,-10.9f,0f ) ;
		autoPerfectTriggerRoot.transform.localPosition = new Vector3( 36.8f,-10.9f,0f ) ;
		antiMissTriggerRoot.transform.localPosition = new Vector3( 36.8f,-10.9f,0f ) ;
		
		autoMarvelousTriggerRoot.transform.localRotation = Quaternion.Euler( 0f,0f, 51.6f ) ;
		autoPerfectTriggerRoot.transform.localRotation = Quaternion.Euler( 0f,0f, 51.6f ) ;
		antiMissTriggerRoot.transform.localRotation = Quaternion.Euler( 0f,0f, 51.6f ) ;
		
		if (!isset)
		{
            // A start trigger of zero or less means no trigger, and a start currency of None falls
            // back to ThapCoin.
            int? trigger = startTrigger > 0? startTrigger : (int?)null;
            if (startCurrency == ConversionKey.None)
				Set(ConversionKey.ThapCoin, trigger,null);
			else
				Set(startCurrency, trigger,null);
		}
	}
	
	public void Set( ConversionAttribute conversionAttribute, int? packageIndex = null)
	{
		// Theme fragments get the product-icon look only when refProductIcon is assigned.
		// Otherwise they take the generic currency path like any other key, and that path is the
		// only one that receives packageIndex.
		if(conversionAttribute.conversionKey == ConversionKey.TF && refProductIcon != null)
		{
			SetThemeFragment(conversionAttribute.productId);
		}
		else
		{
			Set ( conversionAttribute.conversionKey, (int?)conversionAttribute.triggers, packageIndex, (int?)conversionAttribute.triggers2);
		}
	}
	public void SetThemeFragment(string themeProductId)
	{
		refSprite.gameObject.SetActive(false);
		refTrigger.gameObject.SetActive(false);
		
		if(refProductIcon!=null){
			refProductIcon.gameObject.SetActive(true);
            refProductIcon.Set(themeProductId);
		}
		
		if(refProductFrame!=null){
			refProductFrame.gameObject.SetActive(true);
			// Rarity 1 to 4 picks a frame sprite; any other rarity leaves the frame's previous
			// sprite in place.
			switch(Theme.Get(themeProductId).Rarity){
			case 1:
				refProductFrame.sprite = GlobalManager.instance.GetSprite("Fragment_common_frame");
				break;
			case 2:
				refProductFrame.sprite = GlobalManager.instance.GetSprite("Fragment_uncommon_frame");
				break;
			case 3:
				refProductFrame.sprite = GlobalManager.instance.GetSprite("Fragment_rare_frame");
				break;
			case 4:
				refProductFrame.sprite = GlobalManager.instance.GetSprite("Fragment_legendary_frame");
				break;
			}
		}
		
		isset = true;
	}
	
	public void Set( ConversionKey currency, int? trigger, int? packageIndex = null, int? trigger2 = null )
	{
		// This reverses SetThemeFragment: it shows the currency sprite and hides the trigger text,
		// product icon and frame, so a reused widget switching between looks keeps no stale parts
		// visible.
		refSprite.gameObject.SetActive(true);
		refTrigger.gameObject.SetActive(false);
		
		if(refProductIcon != null){
			refProductIcon.gameObject.SetActive(false);
		}
		
		if(refProductFrame != null){
			refProductFrame.gameObject.SetActive(false);
		}
		
		this.Currency = currency;
		this.Trigger = trigger;
		this.Trigger2 = trigger2;
		
		EasyShopHelper.SetupCurrencySpriteNewUI(refSprite, currency, packageIndex, trigger, trigger2, false);
		
		isset = true;
	}
	
	private void Set(int? trigger)
	{
		this.Trigger = trigger;

		if( trigger.HasValue && CurrencyHelper.IsTriggerableCurrency( Currency ) ) {
			refTrigger.text = trigger.Value.ToString();
        } else {
			refTrigger.text = string.Empty;
        }

        GameObject triggerObj = null;
		if(this.Currency == ConversionKey.AutoMarvelous){
            triggerObj = autoMarvelousTriggerRoot;
        }else if(this.Currency == ConversionKey.AutoPerfect){
            triggerObj = autoPerfectTriggerRoot;
        }else if(this.Currency == ConversionKey.AntiMiss){
            triggerObj = antiMissTriggerRoot;
        }
        
        if (triggerObj == null)
            return;

		refTrigger.transform.parent = triggerObj.transform;
		refTrigger.transform.localPosition = new Vector3( 0f, 0f, -1f );
		refTrigger.transform.localRotation = Quaternion.identity;

	}
}
