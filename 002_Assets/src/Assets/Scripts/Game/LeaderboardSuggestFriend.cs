using UnityEngine;

// The last row of the friends leaderboard, suggesting to invite more friends to the song.
public class LeaderboardSuggestFriend : MonoBehaviour
{
	public UIDragCamera dragCamera;
	public string productId;
	public Difficulty difficulty;
}
