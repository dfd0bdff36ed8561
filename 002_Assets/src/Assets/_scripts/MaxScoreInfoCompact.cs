using System;

// A level's maximum combos as the products table keeps them: {"MaxCombo":n,"TM_MaxCombo":n}.
[Serializable]
public struct MaxScoreInfoCompact
{
	public int MaxCombo;
	public int TM_MaxCombo;
}
