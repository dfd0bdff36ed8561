// One sort key of the trophy sets; an odd sortIndex reverses the order.
public struct TrophySetCompareEntry
{
	public TrophySetCompareType compareType;
	public int sortIndex;
}
