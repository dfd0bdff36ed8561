using UnityEngine;

// The bar of the older screens: the player's name and level and the balances of its currency widgets.
public class PlayerBar : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel levelLabel;

	public void ToggleOn()
	{
		gameObject.SetActive(true);
		UpdateUI();
	}

	public void UpdateUI()
	{
		nameLabel.text = AccountPortal.CurrentAccountDisplayName;
		levelLabel.text = AccountPortal.CurrentAccountLevel.ToString();
		foreach (CurrencyWidget widget in GetComponentsInChildren<CurrencyWidget>(true))
		{
			widget.SyncCurrentValue();
		}
	}

	// Updates the bars on screen; toggleOn also shows them.
	public static void TryUpdate(bool toggleOn)
	{
		foreach (PlayerBar bar in FindObjectsOfType<PlayerBar>())
		{
			if (toggleOn)
				bar.ToggleOn();
			else
				bar.UpdateUI();
		}
	}
}
