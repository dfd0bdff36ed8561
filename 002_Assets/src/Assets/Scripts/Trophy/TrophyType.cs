// The trophies of a song played at a lane count and difficulty.
public enum TrophyType
{
	Clear,
	AllCombo,
	AllPerfect,
	AllThapster,
	AllPerfectOrThapster
}
