using UnityEngine;

// A VIP badge: shown while the player's VIP licence runs.
public class VipSprite : MonoBehaviour
{
    public UISprite sprite;

    public static void UpdateAll()
    {
        foreach (VipSprite vipSprite in FindObjectsOfType<VipSprite>())
            vipSprite.UpdateUI();
    }

    public void UpdateUI()
    {
        sprite.enabled = VIPManagerInstance.Instance.IsActive();
    }
}
