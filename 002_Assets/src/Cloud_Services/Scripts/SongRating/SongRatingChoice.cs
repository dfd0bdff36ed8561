// How the player rated a song after playing it; sent to the server as its number.
public enum SongRatingChoice
{
	None,
	Poor,
	Fair,
	Good,
	Great,
	Excellent
}
