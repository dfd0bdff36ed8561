using System;
using UnityEngine;

// A cover over the whole screen that fades in (speed: opacity per second), then runs what comes next,
// mostly a change of scene.
public class ScreenFader : MonoBehaviour {
    public UIWidget cover;

    float speed;
    Action done;

    public static void FadeIn(float speed, Action done) {
        ScreenFader fader = GlobalManager.instance.CreateScreenFader();
        fader.speed = speed;
        fader.done = done;
        fader.cover.alpha = 0f;
    }

    // Covers the screen at once.
    public static void FadeInNow() {
        GlobalManager.instance.CreateScreenFader().cover.alpha = 1f;
    }

    void Update() {
        cover.alpha = Mathf.Min(1f, cover.alpha + speed * Time.unscaledDeltaTime);
        if (cover.alpha >= 1f && done != null) {
            Action next = done;
            done = null;
            next();
        }
    }
}
