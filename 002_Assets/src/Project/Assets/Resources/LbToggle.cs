/*
 * A leaderboard toggle button whose icon and label reflect or fix the friends/global view of a
 * LeaderboardControl. It removes itself if it needs Facebook and the user is not connected.
 */
using UnityEngine;

public class LbToggle : MonoBehaviour
{
	public enum LBToggleType { None, Friends, Global }
	public UILabel label;

	public LeaderboardControl leaderboard;
	public UISprite sprite;
	public GameObject button;
	public bool requireFacebookSignedIn;
	public LBToggleType type;
	
	
	void Start()
	{
		UpdateLabel();
		
		// A Global toggle switches on its UIAnchor only while Facebook is connected.
		if (requireFacebookSignedIn && !FacebookConnect2.IsConnected)
			Destroy(gameObject);
		else if (FacebookConnect2.IsConnected && type == LBToggleType.Global && GetComponent<UIAnchor>())
		{
			GetComponent<UIAnchor>().enabled = true;
		}
			
		
		if (button != null)
			button.SetActive(true);
	}
	
	public void Toggle()
	{
		// The label is refreshed after the leaderboard switches, so a None-type toggle shows the
		// new state.
		leaderboard.Toggle();
		UpdateLabel();
	}

	void UpdateLabel()
	{
		// A None toggle offers the opposite view: while Global is shown it displays the Friends
		// label and icon, and the reverse. Friends and Global toggles always show their own label.
		if  ((type == LBToggleType.None && leaderboard.currentShow == LeaderboardControl.LeaderboardType.Global) ||
			type == LBToggleType.Friends)
		{
			if (sprite != null)
				sprite.spriteName = "ic_challenge";
			if (label != null)
				label.text = Locale.Strings.Leaderboard_friends;
		}
		
		else if ((type == LBToggleType.None && leaderboard.currentShow == LeaderboardControl.LeaderboardType.Friends) ||
			type == LBToggleType.Global)
		{
			if (sprite != null)
				sprite.spriteName = "ic_friends";
			if (label != null)
				label.text = Locale.Strings.Leaderboard_global;
		}
	}
}
