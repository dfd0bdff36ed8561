/*
 * Spins a highlight across the reward items, slowing down until it stops on the received item. It
 * then marks that item received and calls the done callback. Animate sets up the run and arms it
 * after a delay, and Update drives it each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class PostGameDialogRewardGridSpinAnimator : MonoBehaviour
{
    private List<PostGameDialogRewardItem> items;
    private PostGameDialogRewardItem target;
    private float timer = 0;
    private int targetSlotIndex;
    private bool animationStart = false;
    private PostGameDialogRewardItem lastHighlight;

    private System.Action rewardAnimationDone;

    public void Animate(List<PostGameDialogRewardItem> items, PostGameDialogRewardItem target, float delay, System.Action rewardAnimationDone)
    {
        // With nothing to land on, the callback runs at once so the dialog still moves on.
        if (items == null || target == null || !items.Contains(target))
        {
            rewardAnimationDone();
            return;
        }

        this.items = items;
        this.target = target;
        // The timer climbs from -12 to 0, so the highlight passes through twelve steps before it
        // reaches the target.
        timer = -12f;
        targetSlotIndex = this.items.IndexOf(target);
        animationStart = false;
        lastHighlight = null;
        this.rewardAnimationDone = rewardAnimationDone;

        Invoke("AnimationStart", delay);
    }

    private void AnimationStart()
    {
        animationStart = true;
    }

    /// <summary>
    /// C# % keeps the sign of x, so negative results are shifted up: mod(-2, 8) is 6.
    /// </summary>
    private int mod(int x, int m)
    {
        int r = x % m;
        return r < 0 ? r + m : r;
    }

    private void Update()
    {
        if (animationStart && timer < 0)
        {
            // Speed scales with the distance left: 13 units a second at -12 but about 1 near 0, so
            // the spin slows as it ends.
            timer += Time.deltaTime * (Mathf.Abs(timer) + 1);
            if (timer > 0)
            {
                timer = 0;
            }

            if (timer == 0)
            {
                if (lastHighlight != null)
                {
                    lastHighlight.SetSpinHighlight(false);
                }
                target.SetSpinHighlight(true);
                target.SetReceived(true);
                target.PlayReceiveAnimation();
                animationStart = false;
                rewardAnimationDone();
            }
            else
            {
                // The cast truncates toward zero, so d runs from -12 up to 0 and the highlight
                // moves forward. Example: with 8 items, target 3 and timer -5.7, d is -5 and the
                // highlight is on slot 6. Between -1 and 0 it sits on the target.
                int d = (int) timer % items.Count;
                var i = items[mod(targetSlotIndex + d, items.Count)];
                if (i != lastHighlight)
                {
                    i.SetSpinHighlight(true);
                    if (lastHighlight != null)
                    {
                        lastHighlight.SetSpinHighlight(false);
                    }
                    lastHighlight = i;
                }
            }
        }
    }
}
