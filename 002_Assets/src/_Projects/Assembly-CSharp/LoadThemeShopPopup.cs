/*
 * Hides itself on Awake; LoadThemeShop asks GlobalManager to build the theme shop.
 */
using UnityEngine;

public class LoadThemeShopPopup : MonoBehaviour
{

    void Awake()
    {
        gameObject.SetActive(false);
    }
    public void LoadThemeShop()
    {
        GlobalManager.instance.CreateThemeShop();
    }
}
