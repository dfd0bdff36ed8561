// Where in the game an ad is shown; the names are read back from the region's ad settings (<Net>_Locations).
public enum AdLocation {
	None,
	Splash,
	Loading,
	Ending,
	Ended,
	EndGame,
	Summary,
	LevelSummary_Banner,
	FreeVIP,
	EasyShop,
	TopMenuEvent
}
