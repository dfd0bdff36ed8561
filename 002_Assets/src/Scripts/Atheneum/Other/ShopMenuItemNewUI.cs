/*
 * A tab button in the shop dialog. Setup marks the tab active or inactive by comparing its type
 * with the dialog's current type. Call reopens the shop on this tab and hands over the dialog's
 * onClosed callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopMenuItemNewUI : MonoBehaviour 
{
    private ShopDialogNewUI dialog;

	private EasyShopType currentShopType;

    public EasyShopType shopType;
	public Image background;

	void Awake() 
	{
		// Maps ThapPoint_VIP to VIP before Setup compares types.
		if (shopType == EasyShopType.ThapPoint_VIP)
		{
			shopType = EasyShopType.VIP;
		}
	}

    public void Setup(ShopDialogNewUI dialog, EasyShopType currentType)
    {
        this.dialog = dialog;
		this.currentShopType = currentType;

        if (currentType != shopType)
        {
            background.sprite = GlobalManager.instance.GetSprite("slice_tab_deactive");
        }
        else
        {
			background.sprite = GlobalManager.instance.GetSprite("slice_tab_active");
        }
    }

    public void Call()
    {
        // Clicking the tab that is already current does nothing.
        if (currentShopType != shopType)
        {
			MeldaniaAnalyticsTagManager.TrackEventEasyShopChangeTab(shopType);
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
            var callback = dialog.onClosed;
            dialog.onClosed = null;

            ShopDialogNewUI.Show(shopType, callback, null);
        }
    }
}
