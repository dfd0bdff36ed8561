/*
 * A button that spends a potion to restore HP during play. Set binds the potion and its price, or
 * hides the button for good when the potion is null. UpdateUI shows either the owned count or the
 * price. UsePotionCallback checks its guards, applies the heal at once, disables the button and
 * calls potion.Use with two callbacks. The first re-enables the button and refreshes it. The
 * second re-enables it, rolls the heal back and resumes with a countdown.
 */
using UnityEngine;

public class InGameUsePotionButton : MonoBehaviour 
{
	GamePlayScreen gamePlayScreen;
	Potion potion;

	public AudioClip sfx;

	public PriceWidget priceWidget;
	public GameObject potionAmountRoot;
	public GameObject potionPriceRoot;
	public UILabel potionAmountLabel;
	public UISprite buttonSprite;
	public Collider buttonCollider;


	bool isPermanentHidden;
	int currentAmount;



	public void Set(GamePlayScreen gamePlayScreen, Potion potion)
	{
		if(potion == null)
		{
			HidePermanent();
			return;
		}

		this.gamePlayScreen = gamePlayScreen;
		this.potion = potion;

		priceWidget.Setup(potion.buyConversion.Input, potion.buyConversion.InputValue);

		UpdateUI();
	}

	public void Show()
	{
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
		isPermanentHidden = true;
		Hide();
	}

	void DisableButton()
	{
		buttonSprite.color = Color.gray;
		buttonCollider.enabled = false;
	}

	void EnableButton()
	{
		buttonSprite.color = Color.white;
		buttonCollider.enabled = true;
	}

	void UpdateUI()
	{
		if(isPermanentHidden)
			return;

		// UpdateUI only ever greys the button out; EnableButton is called only from the two
		// potion.Use callbacks.
		if(!potion.HasSufficientResource)
			DisableButton();

		gameObject.SetActive(true);
				
		// With potions owned the count is shown; with none the buy price is shown.
		if(potion.CurrentOwnedAmount > 0)
		{
			potionAmountLabel.text = potion.CurrentOwnedAmount.ToString();
			potionAmountRoot.SetActive(true);
			potionPriceRoot.SetActive(false);


			
		}
		else
		{
			potionAmountRoot.SetActive(false);
			potionPriceRoot.SetActive(true);
		}
	}

	void UsePotionCallback()
	{
		// Nothing happens while pausing, with no potion, when dead, at full HP, or while a
		// database transaction is pending. Insufficient resources hide the button.
		if(gamePlayScreen.timer.isPausing)
			return;

		if(potion == null)
			return;

		if(gamePlayScreen.hitEval.hpEval.IsDead)
			return;

		if(gamePlayScreen.hitEval.hpEval.IsHpFull)
			return;

		if(!potion.HasSufficientResource)
		{
			gameObject.SetActive(false);
			return;
		}

		if(DatabaseHubWorker.HasTransaction)
			return;

		GlobalManager.PlaySFX(sfx);

		// HP is applied before potion.Use finishes, which is why the second callback calls
		// RollbackPotion.
		gamePlayScreen.hitEval.hpEval.UsePotion();
		DisableButton();

		potion.Use(
			delegate() {
				EnableButton();
				UpdateUI();
			},
			delegate() {
				EnableButton();
				gamePlayScreen.hitEval.hpEval.RollbackPotion();

				gamePlayScreen.gameVis.DoCountDown(false);
			}, 
			gamePlayScreen.timer, 
			gamePlayScreen.gameVis, 
			gamePlayScreen.TryPause);
	}
}
