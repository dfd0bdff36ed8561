using UnityEngine;

public class tmbgManager : MonoBehaviour {

	/// <summary>
	/// Shared multiplier read every frame by each randomRot.
	/// </summary>
	public float globalSpeed = 10.0f;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	
	}
}
