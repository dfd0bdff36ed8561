// Told by ProfileTrophiesSortAndFilter when the sort or the filter changes.
public interface IProfileTrophiesSortAndFilter
{
	void SortAndFilter(TrophySetCompareEntry[] compareEntriesArray, GamePlayMode mode, Difficulty difficulty);
}
