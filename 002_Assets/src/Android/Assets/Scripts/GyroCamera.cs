/*
 * Turns this object to follow the device gyroscope, easing toward each new attitude; without a
 * gyroscope the component removes itself in Awake.
 */
using UnityEngine;

public class GyroCamera : MonoBehaviour                                 
{
	const float LERP_SPEED = 3.0f;

	Quaternion last;

	void Awake ()
	{
		if (SystemInfo.supportsGyroscope) {
			Input.gyro.enabled = true;
		} else {
			Destroy (this);
		}
	}
	void OnDestroy ()
	{
		if (SystemInfo.supportsGyroscope) {
			Input.gyro.enabled = false;
		}
	}

	void Start () 
	{
		last = Input.gyro.attitude;
	}

	void Update () 
	{
		var cur = Input.gyro.attitude;
		// The Slerp factor grows with the angle gap, so at 60 fps a 10° gap gives 10 × 0.0167 × 3
		// ≈ 0.5. Any factor of 1 or more snaps straight to cur.
		var tobe = Quaternion.Slerp (last, cur, Quaternion.Angle (last, cur) * Time.deltaTime * LERP_SPEED);
		// Converts the attitude into this object's frame with a fixed 90° X pre-rotation and a
		// 180° Z post-rotation.
		transform.localRotation = Quaternion.Euler (90f, 0, 0) * tobe * new Quaternion (0, 0, 1, 0);
		last = tobe;
	}
}
