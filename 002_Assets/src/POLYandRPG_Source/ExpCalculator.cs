// The player's level from experience: level 1 starts at 0 exp and each level needs 100 exp more than the one before.
public static class ExpCalculator
{
	const int ExpStep = 100;

	public static int GetMinExpForLevel(int level)
	{
		return ExpStep * level * (level - 1) / 2;
	}

	public static int GetCurrentLevel(int exp)
	{
		int level = 1;
		while (GetMinExpForLevel(level + 1) <= exp)
			level++;
		return level;
	}

	// Exp gained within the current level, exp the level needs, and the share done.
	public static void CurrentLevelExp(int exp, out int currentLevelExp, out int nextLevelExp, out float progress)
	{
		int level = GetCurrentLevel(exp);
		currentLevelExp = exp - GetMinExpForLevel(level);
		nextLevelExp = GetMinExpForLevel(level + 1) - GetMinExpForLevel(level);
		progress = (float)currentLevelExp / nextLevelExp;
	}
}
