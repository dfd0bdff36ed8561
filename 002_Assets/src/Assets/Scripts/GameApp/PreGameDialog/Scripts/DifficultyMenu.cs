/*
 * Holds the label and caption references for the basic, normal and expert difficulty entries; the
 * class sets none of them itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DifficultyMenu : MonoBehaviour
{

	public UILabel basic;
	public UILabel normal;
	public UILabel expert;
	
	public UILabel basic_caption;
	public UILabel normal_caption;
	public UILabel expert_caption;

	
	// Use this for initialization
	void Awake ()
	{



		

	}
}
