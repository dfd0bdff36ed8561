/*
 * Shows the chosen play mode on the trophy filter button through its ModeLabel.
 */
using UnityEngine;

public class ProfileTrophiesFilterButton_Mode : MonoBehaviour
{
	public ModeLabel modeLabel;
	
	public void Set(GamePlayMode mode)
	{
		modeLabel.Set(mode, true, true);
	}
}
