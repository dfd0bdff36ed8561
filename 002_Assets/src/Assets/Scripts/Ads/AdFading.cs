using System;
using UnityEngine;

// Fades an ad's picture in over a given time, then calls back.
public class AdFading : MonoBehaviour {
	public UIWidget widget;

	float speed;
	Action done;

	public void FadeIn(float duration, Action done) {
		widget.alpha = 0f;
		speed = 1f / duration;
		this.done = done;
	}

	void Update() {
		if (speed <= 0f)
			return;
		widget.alpha = Mathf.Min(1f, widget.alpha + speed * Time.deltaTime);
		if (widget.alpha >= 1f) {
			speed = 0f;
			if (done != null)
				done();
		}
	}
}
