/*
 * Both Set overloads end in the GamePlayMode one. colored changes only the Thapster text, and
 * withModeWord adds the locale's mode word after a space.
 */
using UnityEngine;

// The name of a play mode: Standard, Thapster, or all modes (None, Unavailable).
public class ModeLabel : MonoBehaviour
{
	public UILabel label;

	public void Set(bool isThapsterMode, bool colored)
	{
		Set(isThapsterMode ? GamePlayMode.Thapster : GamePlayMode.Standard, colored, false);
	}

	public void Set(GamePlayMode mode, bool colored, bool withModeWord)
	{
		string text;
		if (mode == GamePlayMode.Standard)
		{
			text = Locale.Strings.HomeScreen_standard;
		}
		else if (mode == GamePlayMode.Thapster)
		{
			text = colored ? Locale.Strings.HomeScreen_thapsterColored : Locale.Strings.HomeScreen_thapster;
		}
		else
		{
			text = Locale.Strings.HomeScreen_all;
		}
		label.text = withModeWord ? text + " " + Locale.Strings.HomeScreen_mode : text;
	}
}
