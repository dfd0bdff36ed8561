/*
 * Labels one profile-screen tab with localized text and switches its highlighted look, and a click
 * asks the scene's ProfileScreen to change to this item's tab.
 */
using UnityEngine;

public class ProfileScreenTabItem : MonoBehaviour
{
	public ProfileScreenTab tab;
	public UILabel label;
	public UISprite frame;
	public GameObject frameAnim;
	
	void Awake()
	{
		Set(tab);
	}
	
	void Callback()
	{
		// Looks up the ProfileScreen in the scene on every click instead of holding a reference to
		// it.
		GameObject.FindObjectOfType<ProfileScreen>().ChangeTab(tab);
	}
	
	public void Toggle(bool on)
	{
		frame.gameObject.SetActive(on);
		// An inactive tab keeps its label at 80% alpha, while the active tab is fully white and
		// shows its frame.
		label.color = on? Color.white : new Color(1f,1f,1f,0.8f);
		
		if(on)
		{
			UIHelper.ResetTweens(frameAnim, false);
		}
	}
	
	public void Set(ProfileScreenTab tab)
	{
		label.text = GetTabString(tab);
	}
		
	string GetTabString(ProfileScreenTab tab)
	{
		switch(tab)
		{
			case ProfileScreenTab.Account:
				return Locale.Strings.profileScreen_MenuAccount;
			case ProfileScreenTab.Songs:
				return Locale.Strings.profileScreen_MenuSongs;
			case ProfileScreenTab.Friends:
				return Locale.Strings.profileScreen_MenuFriends;
			case ProfileScreenTab.Help:
				return Locale.Strings.profileScreen_MenuHelp;
			default:
				// A tab with no localized string shows its enum name.
				return tab.ToString();
		}
	}
}
