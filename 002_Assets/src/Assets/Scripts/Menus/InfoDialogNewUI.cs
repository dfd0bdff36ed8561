/*
 * Base for popup dialogs. Awake collapses root to zero scale and enables the scale tween to grow
 * it. AnimateClose plays that tween back and names AnimateCloseDone as the finish callback, which
 * hides the tween's object and destroys the dialog.
 */
using UnityEngine;

public class InfoDialogNewUI : MonoBehaviour
{
    public TweenScale tweenScale;
    public GameObject root;
    bool isAnimiatePopup = false;

    public void Close()
    {
        Destroy(this.gameObject);
    }

    void Awake()
    {
        root.transform.localScale = new Vector3(0, 0, 1);
        PopupAnimate();
    }
    void PopupAnimate()
    {
        tweenScale.enabled = true;
        isAnimiatePopup = true;
    }
    public void AnimateClose()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
        tweenScale.callWhenFinished = "AnimateCloseDone";
        // If the popup tween has not been started, from and to are swapped and the tween is played
        // forward, which also shrinks the dialog.
        if (!isAnimiatePopup)
        {
            Vector3 to = tweenScale.@from;
            tweenScale.@from = tweenScale.to;
            tweenScale.to = to;
            tweenScale.enabled = true;
            tweenScale.Play(true);
        }
        else
        {            
            tweenScale.Play(false);
        }
    }
    public void AnimateCloseDone()
    {
        tweenScale.enabled = false;
        tweenScale.gameObject.SetActive(false);
        Close();
    }
}
