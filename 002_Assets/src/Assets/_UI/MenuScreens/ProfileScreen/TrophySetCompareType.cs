// What the profile's trophy sets are sorted by.
public enum TrophySetCompareType
{
	None,
	AllCombo,
	AllPerfect,
	Name,
	Rank,
	Recent
}
