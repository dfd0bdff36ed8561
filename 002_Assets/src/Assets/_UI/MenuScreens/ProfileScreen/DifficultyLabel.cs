using UnityEngine;

// The name of a difficulty, in its colour when asked.
public class DifficultyLabel : MonoBehaviour
{
	public UILabel label;

	public void Set(Difficulty difficulty, bool colored)
	{
		string text = GameModeKeys.GetDifficultyName(difficulty);
		if (colored)
		{
			switch (difficulty)
			{
				case Difficulty.easy:
					text = "[66FF99]" + text + "[-]";
					break;
				case Difficulty.medium:
					text = "[FFCC33]" + text + "[-]";
					break;
				case Difficulty.hard:
					text = "[FF6666]" + text + "[-]";
					break;
			}
		}
		label.text = text;
	}

	// The difficulty of the game being set up.
	public void AutoSet()
	{
		Set(TheGame.Difficulty, true);
	}
}
