/*
 * Shows or hides a level lock over a song's button; a locked song gets its minimum level as
 * "Lv.N", a dimmed sprite and a stopped tween.
 */
using UnityEngine;

public class PreGameLockIconController : MonoBehaviour {

    public GameObject LockObject;
    public UISprite spriteButton;
    public UITweener tween;
    public UILabel label;
    
    public void UpdateLockIcon(string productId) {
        bool isLockedSong = ProductLocker.IsLockedSong(productId);

        if (isLockedSong)
        {
            int MinimumLevel = ProductLocker.GetMinimumLevel(productId);
            label.text = "Lv." + MinimumLevel;
            spriteButton.color = new Color(0.4f, 0.4f, 0.4f);
            tween.enabled = false;
            // Scale is reset to 1 because the stopped tween would keep whatever scale it had
            // reached.
            tween.gameObject.transform.localScale = new Vector3(1,1,1);
        }
        else
        {
            tween.enabled = true;
            spriteButton.color = new Color(1, 1, 1, 1);
        }
        LockObject.SetActive(isLockedSong);
    }
}
