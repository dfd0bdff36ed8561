using UnityEngine;

public class BlinkBorder : MonoBehaviour {
	public Gameplay_Timer timer;
	private Renderer _renderer;
	// Use this for initialization
	void Start () {
		this._renderer = this.gameObject.GetComponent<Renderer>();
	}

	// Update is called once per frame
	void Update () {
		// Abs keeps negative beats in range, e.g. -0.1 gives 0.1.
		float beatMod = Mathf.Abs(this.timer.currentBeat % 1.0f);
		// Shown only within 0.15 of a whole beat, e.g. beats 4.9 and 5.1 show, 5.5 hides.
		bool isVisible = beatMod <= 0.15f || beatMod >= 0.85f;
		this._renderer.enabled = isVisible;
	}
}
