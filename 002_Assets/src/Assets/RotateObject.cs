/*
 * Spins the object about its up axis, speeding toward 800 degrees a second while any database or
 * file transaction is pending and slowing toward 20 otherwise.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {

    float velocity = 400;
	void Update () {
        if(DatabaseHubWorker.TransactionsCount > 0 || FileManagerWorker.TransactionsCount > 0) {
            velocity += Time.deltaTime * 800;
        } else {
            velocity -= Time.deltaTime * 700;
        }

        velocity = Mathf.Clamp(velocity, 20, 800);

		this.gameObject.transform.Rotate(Vector3.up, -Time.deltaTime*velocity);
	}
}
