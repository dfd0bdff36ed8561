using UnityEngine;


public class DailyLogInUI_Reward : MonoBehaviour
{
	public UILabel rewardName;
	public UISprite icon;

	public void SetName(string name)
	{
		rewardName.text = name;
	}

	public void SetIcon(string spriteName)
	{
		// A null or empty name keeps the current icon.
		if(string.IsNullOrEmpty(spriteName))
			return;

		icon.spriteName = spriteName;
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
