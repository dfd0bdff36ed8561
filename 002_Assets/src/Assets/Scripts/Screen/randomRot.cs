/*
 * Spins the object about a random axis from a random start angle, at a random rate of up to 2π
 * times the shared tmbgManager globalSpeed per second; Quaternion.AngleAxis reads the angle as
 * degrees.
 */
using UnityEngine;

public class randomRot : MonoBehaviour {



	private tmbgManager manager;

	private Vector3 randomAxis;
	private float randomSpeed;
	private float angle;

	void Awake(){

		manager = FindObjectOfType<tmbgManager> ();
	}

	

	void Start () {
		randomAxis = Random.onUnitSphere;
		randomSpeed = Random.value * 3.1415927f  * 2;

		angle = Random.Range(-3.1415927f,3.1415927f);

	}
	
	// Update is called once per frame
	void Update () {
		angle += randomSpeed * manager.globalSpeed * Time.smoothDeltaTime;
		transform.localRotation = Quaternion.AngleAxis(angle,randomAxis);
	}
}
