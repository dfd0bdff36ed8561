/*
 * Shows the game mode for a product and lets the arrow callbacks switch between Standard and
 * Thapster, passing each change to the pre-game dialog through ChangeMode. Set must run first,
 * because it stores the mode and decides whether switching is locked.
 */
using UnityEngine;

public class PreGameModeSelect : MonoBehaviour 
{
	public PreGameDialog  pregame;
	public UILabel        label;
	public UISprite       leftSprite;
	public UISprite       rightSprite;

	private SpeedMultiplierController speedMultiplierController;
	private GamePlayMode    mode;
	private bool            isFixed;

	public void Set(GamePlayMode mode, string productId)
	{
		this.mode = mode;

        // Switching is locked when the product is not visible for the true argument or is
        // Thapster-exclusive. An exclusive product also hides both arrows and keeps the label
        // fully opaque, while the other locked case grays the arrows and fades the label to 60%
        // alpha.
        isFixed = ProductsTable.Instance.IsVisible(true, productId) == false || ProductsTable.Instance.IsThapsterModeExclusive(productId);

		if (isFixed)
		{
			leftSprite.spriteName = "ic_up_gray";
			rightSprite.spriteName = "ic_up_gray";
			label.color = new Color(1, 1, 1, 0.6f);

            if (ProductsTable.Instance.IsThapsterModeExclusive(productId))
            {
                leftSprite.gameObject.SetActive(false);
                rightSprite.gameObject.SetActive(false);
                label.color = new Color(1, 1, 1, 1);
            }
		}

		UpdateUI();
	}

	private void UpdateUI()
	{
		if (mode == GamePlayMode.Standard)
		{
			label.text = Locale.Strings.standardMode;
		}
		else
		{
			label.text = Locale.Strings.thapsterdMode;
		}
	}

	/// <summary>
	/// Either arrow flips the mode between the two values, and it does nothing while locked.
	/// </summary>
	private void LeftCallback()
	{
		if (isFixed)
			return;

        if (mode == GamePlayMode.Standard)
        {
            mode = GamePlayMode.Thapster;
        }
        else
        {
            mode = GamePlayMode.Standard;
        }

        UpdateUI();

        pregame.ChangeMode(mode);
    }

	private void RightCallback()
	{
		if (isFixed)
			return;

        if (mode == GamePlayMode.Standard)
        {
            mode = GamePlayMode.Thapster;
        }
        else
        {
            mode = GamePlayMode.Standard;
        }

        UpdateUI();

        pregame.ChangeMode(mode);
    }
}
