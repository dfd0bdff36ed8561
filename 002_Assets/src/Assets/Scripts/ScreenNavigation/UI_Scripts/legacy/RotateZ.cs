using UnityEngine;

public class RotateZ : MonoBehaviour {
	public float velocity = 120f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Turns by a negative angle at velocity degrees per second. The default of 120 completes a
		// full turn every 3 s.
		gameObject.transform.Rotate (0, 0, -Time.deltaTime * velocity);
	}
}
