/*
 * Shows the chosen difficulty on the trophy filter button through its DifficultyLabel.
 */
using UnityEngine;

public class ProfileTrophiesFilterButton_Difficulty : MonoBehaviour
{
	public DifficultyLabel difficultyLabel;
	
	public void Set(Difficulty difficulty)
	{
		difficultyLabel.Set(difficulty, true);
	}
}
