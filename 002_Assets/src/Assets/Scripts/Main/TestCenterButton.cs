/*
 * Destroys its own game object on wake; a click would open the test dialog.
 */
using UnityEngine;

public class TestCenterButton : MonoBehaviour 
{
	void Awake()
	{
		Destroy(gameObject);
	}
	void ButtonClick()
	{
		TestCenterDialog.Show();
	}
}
