using UnityEngine;

// A heading row between the parts of a leaderboard.
public class LeaderboardSplitter : MonoBehaviour
{
    public UILabel label;
    public UIDragCamera dragCamera;

    public void SetText(string text)
    {
        label.text = text;
    }
}
