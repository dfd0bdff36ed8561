using UnityEngine;

// The grade sprite of a rank ("rank_S", ...).
public class RankSprite : MonoBehaviour
{
	public UISprite sprite;

	public void SetRank(HitEval.Rank rank)
	{
		sprite.spriteName = "rank_" + rank;
	}
}
