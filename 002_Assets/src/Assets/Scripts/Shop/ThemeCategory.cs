// A category of the theme shop (filter of the themes listed).
public enum ThemeCategory
{
	NewRelease,
	All,
	Owned,
	Shop,
	Ability,
	VIPOnly,
	Free,
	Favorite,
	Event
}
