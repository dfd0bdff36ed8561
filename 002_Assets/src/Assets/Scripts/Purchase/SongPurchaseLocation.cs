// Where a song purchase was started from.
public enum SongPurchaseLocation
{
	None,
	SongInfoScreen,
	TrialEndDialog
}
