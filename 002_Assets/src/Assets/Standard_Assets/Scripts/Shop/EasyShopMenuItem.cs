/*
 * Acts as one tab of the shop dialog. Awake maps the ThapPoint_VIP type to VIP and sets the tab
 * name, and Setup highlights the tab when it matches the open shop type. Call reopens the shop on
 * this tab and hands over the dialog's onClosed and session.
 */
using UnityEngine;

public class EasyShopMenuItem : MonoBehaviour 
{
	public UILabel label;
	public UISprite underline;
	public EasyShopType shopType;

	EasyShopDialog dialog;
	EasyShopType currentShopType;

	void Awake()
	{
		if (shopType == EasyShopType.ThapPoint_VIP) 
		{
			shopType = EasyShopType.VIP;
		}

		label.text = shopType.GetShopMenuTabName();
	}
	
	public void Setup(EasyShopDialog dialog, EasyShopType currentType)
	{
		this.dialog = dialog;
		currentShopType = currentType;

		if (currentType != shopType)
		{
			// Inactive tabs get grey text and no underline.
			label.color = new Color(0.4f, 0.4f, 0.4f);
			underline.gameObject.SetActive(false);
		}
		else 
		{
			label.color = Color.white;
			underline.gameObject.SetActive(true);
		}
	}

	void Call()
	{
		if (dialog == null)
		{
			// Setup has not run yet, so there is no dialog to switch.
			return; 
		}

		// Clicking the already open tab does nothing.
		if(currentShopType != shopType)
		{
			MeldaniaAnalyticsTagManager.TrackEventEasyShopChangeTab(shopType);
			System.Action onClosed = dialog.onClosed;
			dialog.onClosed = null;
			EasyShopDialog.Show(shopType, onClosed, dialog.session);
		}
	}
}
