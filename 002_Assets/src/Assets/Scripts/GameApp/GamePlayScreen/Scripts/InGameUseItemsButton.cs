/*
 * A one-shot button that turns on a group's disabled auto-trigger power-ups. Set shows icons for
 * up to two distinct conversion keys and hides the button for good when the group has none.
 * UseItems switches from the button view to the active-items view and calls
 * UseAllDisabledAutoTriggers. That method enables the triggers and, when conversions are needed,
 * starts the power-up currency conversion. The callback passed to the conversion disables the
 * button permanently. The flags used, isPermanentHidden and isDisabled decide what Show and
 * HidePermanent do afterwards.
 */
using UnityEngine;

public class InGameUseItemsButton : MonoBehaviour 
{
	public GameObject useItemButtonItemsRoot;
	public GameObject shiftOffset;
	public UISprite useItemButtonItem1;
	public UISprite useItemButtonItem2;

	public GameObject activeItemsRoot;
	public InGameActiveItem activeItem1;
	public InGameActiveItem activeItem2;

	public AudioClip sfx_useItem;

	GamePlayScreen gamePlayScreen;
	AutoTriggerPowerUpGroup autoTriggers;

	/// <summary>
	/// isDisabled takes precedence over the other flags and makes Show, HidePermanent, UseItems and
	/// UseAllDisabledAutoTriggers do nothing; only the conversion callback sets it.
	/// </summary>
	bool isPermanentHidden;
	bool isDisabled;
	bool used;

	// Use this for initialization
	void Awake () 
	{
		useItemButtonItemsRoot.SetActive(true);
		useItemButtonItem1.gameObject.SetActive(false);
		useItemButtonItem2.gameObject.SetActive(false);

		activeItemsRoot.SetActive(false);
		activeItem1.gameObject.SetActive(false);
		activeItem2.gameObject.SetActive(false);
	}

	public void Set(GamePlayScreen gamePlayScreen, AutoTriggerPowerUpGroup autoTriggers)
	{
		this.gamePlayScreen = gamePlayScreen;
		this.autoTriggers = autoTriggers;

		bool hasFirstUI = false;
		bool hasSecondUI = false;
		var firstConvKey = ConversionKey.None;
		var uiCount = 0;

		// The first power always fills slot 1. A later power fills slot 2 only if its key differs
		// from the first key. For example, keys A, A, B, C give slot 1 = A and slot 2 = B, and C
		// is ignored.
		foreach(var power in autoTriggers.allPowerUps)
		{
			if(!hasFirstUI)
			{
				useItemButtonItem1.spriteName = CurrencyHelper.GetSpriteName(power.ConversionKey);
				useItemButtonItem1.MakePixelPerfect();
				useItemButtonItem1.gameObject.SetActive(true);
				activeItem1.Set(power);
				activeItem1.gameObject.SetActive(true);

				firstConvKey = power.ConversionKey;
				hasFirstUI = true;
				uiCount++;
			}
			else if(!hasSecondUI && power.ConversionKey != firstConvKey)
			{
				useItemButtonItem2.spriteName = CurrencyHelper.GetSpriteName(power.ConversionKey);
				useItemButtonItem2.MakePixelPerfect();
				useItemButtonItem2.gameObject.SetActive(true);
				// Moving the offset to zero re-positions the layout once a second icon is present.
				shiftOffset.transform.localPosition = Vector3.zero;
				activeItem2.Set(power);
				activeItem2.gameObject.SetActive(true);

				hasSecondUI = true;
				uiCount++;
			}
		}

		if(uiCount == 0)
			HidePermanent();
	}

	void UseItems()
	{
		
		if(isDisabled)
			return;

		// Taps are ignored while the game is pausing.
		if(gamePlayScreen.timer.isPausing)
			return;

		useItemButtonItemsRoot.SetActive(false);
		activeItemsRoot.SetActive(true);

		// The collider is turned off so the one-shot button cannot be tapped again.
		GetComponent<Collider>().enabled = false;

		UseAllDisabledAutoTriggers();
	}

	public void Show()
	{
		if(isDisabled)
			return;

		// Once used, Show displays the active-items view even if the button was hidden
		// permanently.
		if(used)
		{
			gameObject.SetActive(true);
			useItemButtonItemsRoot.SetActive(false);
			activeItemsRoot.SetActive(true);
			return;
		}

		if(isPermanentHidden)
			return;

		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void HidePermanent()
	{

		if(isDisabled)
			return;

		isPermanentHidden = true;

		// A used button stays visible in its active-items view instead of being hidden.
		if(used)
		{
			gameObject.SetActive(true);
			useItemButtonItemsRoot.SetActive(false);
			activeItemsRoot.SetActive(true);
			return;
		}

		Hide();
	}

	void UseAllDisabledAutoTriggers()
	{
		if(isDisabled)
			return;
		
		if(used)
			return;
		
		// used is set before the null check, so the button counts as spent even without a group.
		used = true;

		if(autoTriggers == null)
			return;

		GlobalManager.PlaySFX(sfx_useItem);


		// Conversions are read before the triggers are enabled, so they reflect the triggers that
		// were disabled.
		var convs = autoTriggers.GenerateUseConversionsFromDisabledAutoTriggers();
		autoTriggers.EnableAllAutoTriggers();

		// Hide followed by Show runs Show again with used set, which switches to the active-items
		// view.
		Hide();
		Show();

		// With no conversions, enabling the triggers is the whole effect.
		if(convs.Length > 0)
		{
			PowerUp.Generic_PowerUpCurrencyConversion(
				convs, 
				false, 
				null, 
				delegate() {

					// Inside the conversion callback the button is disabled for good, play resumes
					// with a countdown, and every auto-trigger is cleared permanently.
					isPermanentHidden = true;
					isDisabled = true;
					gameObject.SetActive(false);

					gamePlayScreen.gameVis.DoCountDown(false);
					autoTriggers.PermanentClearAllAutoTriggers();
				}, 
				gamePlayScreen.timer, 
				gamePlayScreen.gameVis, 
				gamePlayScreen.TryPause);
		}
	}
}
