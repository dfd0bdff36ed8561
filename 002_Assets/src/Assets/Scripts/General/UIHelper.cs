using UnityEngine;

public static class UIHelper {
	// Shrinks the label (in NGUI 2.x its scale is the font size) until its text fits on one line of fill x lineWidth.
	public static void AutoScaleLabel(UILabel label, float fill = 1f) {
		int lineWidth = label.lineWidth;
		if (lineWidth <= 0)
			return;
		label.lineWidth = 0;
		Vector3 scale = label.transform.localScale;
		float width = label.relativeSize.x * scale.x;
		label.lineWidth = lineWidth;
		if (width > lineWidth * fill) {
			float shrink = lineWidth * fill / width;
			label.transform.localScale = new Vector3(scale.x * shrink, scale.y * shrink, scale.z);
		}
	}

	// Plays the tween again from its start.
	public static void ResetTween(UITweener tween) {
		tween.Reset();
		tween.Play(true);
	}

	public static void ResetTweens(GameObject go, bool includeInactive = false) {
		foreach (UITweener tween in go.GetComponentsInChildren<UITweener>(includeInactive))
			ResetTween(tween);
	}

	public static void ChangeLayer(GameObject go, int layer) {
		go.layer = layer;
		foreach (Transform child in go.transform)
			ChangeLayer(child.gameObject, layer);
	}
}
