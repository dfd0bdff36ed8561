/*
 * Points this canvas at the first object tagged uGUICamera and puts the canvas and the optional
 * background particles on the UI sorting layer, the particles at order -1.
 */
using UnityEngine;

public class BGCanvas : MonoBehaviour {

	public ParticleSystem particleBG;

	void Awake () {

		GameObject[] go = GameObject.FindGameObjectsWithTag ("uGUICamera");
		Canvas canvas = GetComponent<Canvas> ();

		if (go.Length > 0) {
			Camera camComp = go[0].GetComponent<Camera>();
			canvas.worldCamera = camComp;
			canvas.sortingLayerName = "UI";
		}

		if (particleBG != null) {
			Renderer rend = particleBG.GetComponent<Renderer> ();
			if (rend != null) {
				rend.sortingLayerName = "UI";
				rend.sortingOrder = -1;
			}
		}
	}
}
