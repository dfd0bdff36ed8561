/*
 * Shows the death prompt, which offers a revive or continuing as a ghost. Set must supply the
 * Revive offer and the GamePlayScreen before Show, which pauses play and hides the item buttons.
 * When the center pad's tween finishes, the side pads appear and the revive side shows either the
 * owned item count or a currency price. Revive spends the resource and resumes play with a
 * countdown, while Ghost marks the run dead and hides the item buttons permanently.
 */
using UnityEngine;

public class InGameDeadUI : MonoBehaviour
{
	public GameObject centerPad;
	public GameObject rightPad;
	public GameObject leftPad;
	public GameObject reviveUseItemRoot;
	public UILabel reviveUseItemAmountOwn;
	public GameObject reviveUseCurrencyRoot;
	public PriceWidget reviveUseCurrencyPriceWidget;

	public UITweener centerPadAnimation;
	public UILabel reviveDescription;
	public UILabel ghostDescription;

	private Revive revive;
	private GamePlayScreen gamePlayScreen;

	public UILabel reviveText;
	public UILabel ghostText;
	public void Set (Revive revive, GamePlayScreen gamePlayScreen)
	{
		this.revive = revive;
		this.gamePlayScreen = gamePlayScreen;
	}

	void Awake ()
	{
		// The tween finish starts the side-pad reveal; OnDestroy unhooks it.
		centerPadAnimation.onFinished = CenterPadAnimationFinish;
		reviveDescription.text = Locale.Strings.DeadUI_ReviveDescription;
		ghostDescription.text = Locale.Strings.DeadUI_GhostDescription;
		if (reviveText != null)
			reviveText.text = Locale.Strings.revive;
		if (ghostText != null)
			ghostText.text = Locale.Strings.ghost;
		

	}


	public void Show ()
	{
		gameObject.SetActive (true);
		UIHelper.ResetTweens (gameObject, true);

		// The pads start hidden on every Show and appear only after the center animation ends.
		leftPad.SetActive (false);
		rightPad.SetActive (false);
		reviveUseItemRoot.SetActive (false);
		reviveUseCurrencyRoot.SetActive (false);

		gamePlayScreen.TryPause ();

		gamePlayScreen.usePotionButtonRoot.Hide();
		gamePlayScreen.useItemButtonRoot.Hide();
	}

	public void Hide ()
	{
		gameObject.SetActive (false);
	}

	void Revive ()
	{
		if (revive == null)
			return;

		// If the player is no longer dying, the prompt is stale and simply closes.
		if (!gamePlayScreen.isDying) {
			Hide ();
			return;
		}

		// While another database transaction is pending, the press is ignored rather than queued.
		if (DatabaseHubWorker.HasTransaction)
			return;

		// Without enough resource, the shop opens for the buy conversion's input currency and the
		// prompt stays open.
		if (!revive.HasSufficientResource) {
			EasyShopDialog.Show (revive.buyConversion.Input.conversionKey, null);
			return;
		}
		ActivityView.Show (string.Empty);
		// On success, HP, the dying and dead flags and the buttons are restored before the
		// countdown. On failure, Show runs again, which pauses play and resets the pads.
		revive.Use (() => {
			ActivityView.Hide ();
			gamePlayScreen.hitEval.hpEval.Revive ();
			gamePlayScreen.isDying = false;
			gamePlayScreen.isDead = false;

			gamePlayScreen.usePotionButtonRoot.Show();
			gamePlayScreen.useItemButtonRoot.Show();

			gamePlayScreen.gameVis.DoCountDown (false);
			Hide ();
		}, () => {
			ActivityView.Hide ();
			Show ();
		}, gamePlayScreen.timer,gamePlayScreen.gameVis ,gamePlayScreen.TryPause);
	}

	void Ghost ()
	{
		if(!gamePlayScreen.isDying) {
			Hide ();
			return;
		}
		gamePlayScreen.isDying = false;
		gamePlayScreen.isDead = true;
		// hitEval.IsDead is the dead flag that score submission sends.
		gamePlayScreen.hitEval.IsDead = true;

		gamePlayScreen.usePotionButtonRoot.HidePermanent();
		gamePlayScreen.useItemButtonRoot.HidePermanent();

		gamePlayScreen.gameVis.DoCountDown (false);
		Hide ();
	}

	void CenterPadAnimationFinish (UITweener t)
	{
		leftPad.SetActive (revive != null);
		rightPad.SetActive (true);

		if (revive != null) {
			int ownedAmount = revive.CurrentOwnedAmount;
			// An owned revive item takes priority over paying with currency.
			if (ownedAmount > 0) {
				reviveUseItemAmountOwn.text = ownedAmount.ToString ();
				reviveUseItemRoot.SetActive (true);
			} else {
				reviveUseCurrencyRoot.SetActive (true);
				reviveUseCurrencyPriceWidget.Setup (revive.buyConversion.Input, revive.buyConversion.InputValue);
			}
		}
	}

	void OnDestroy ()
	{
		centerPadAnimation.onFinished = null;
	}
}
