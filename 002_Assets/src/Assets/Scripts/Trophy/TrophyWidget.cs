/*
 * Set asks TrophyHelper whether the best record earns the trophy. It then shows the icon sprite
 * "trophy_" plus the type name, white when earned and unearnedColor otherwise, with the helper's
 * display name.
 */
using UnityEngine;

// One trophy of a song: lit when the account's best record earns it.
public class TrophyWidget : MonoBehaviour
{
	public UISprite icon;
	public UILabel nameLabel;
	public Color unearnedColor = new Color(0.3f, 0.3f, 0.3f, 1f);

	public bool IsEarned { get; private set; }

	public void Set(TrophyType trophyType, bool isThapsterMode, string productId, Lane lane, Difficulty difficulty)
	{
		if (trophyType == TrophyType.Clear)
		{
			HitEval.Rank rank;
			// A clear earns the trophy only with a rank above F.
			IsEarned = TrophyHelper.IsCleared(isThapsterMode, productId, lane, difficulty, out rank) && rank != HitEval.Rank.F;
		}
		else if (trophyType == TrophyType.AllCombo)
		{
			IsEarned = TrophyHelper.IsAllCombo(isThapsterMode, productId, lane, difficulty);
		}
		else
		{
			// AllPerfect, AllThapster and AllPerfectOrThapster all take this test.
			IsEarned = TrophyHelper.IsAllPerfectOrThapster(isThapsterMode, productId, lane, difficulty);
		}

		if (trophyType == TrophyType.AllPerfectOrThapster)
		{
			// This is resolved after the earned test, so in Thapster mode the combined type shows
			// the trophy_AllThapster sprite and name.
			trophyType = isThapsterMode ? TrophyType.AllThapster : TrophyType.AllPerfect;
		}
		icon.spriteName = "trophy_" + trophyType;
		icon.color = IsEarned ? Color.white : unearnedColor;
		nameLabel.text = TrophyHelper.GetTrophyDisplayName(trophyType);
	}
}
