using UnityEngine;

// The most a level's sequence can count: one combo per tap or flick and a chain's combo ticks, in each mode.
// Products keep it per lane and difficulty as JSON (the compact form).
public class MaxScoreInfo
{
	internal readonly SequenceKeyMeta[] keys;
	public int MaxCombo;
	public int TM_MaxCombo;

	public MaxScoreInfo(SequenceKeyMeta[] keys)
	{
		this.keys = keys;
		for (int i = 0; i < keys.Length; i++)
		{
			MaxCombo += SequenceData.GetComboUnits(keys, i);
		}
		TM_MaxCombo = MaxCombo;
	}

	public int GetMaxCombo(bool isThapsterMode)
	{
		return isThapsterMode ? TM_MaxCombo : MaxCombo;
	}

	public static MaxScoreInfoCompact FromJsonString(string json)
	{
		return string.IsNullOrEmpty(json) ? new MaxScoreInfoCompact() : JsonUtility.FromJson<MaxScoreInfoCompact>(json);
	}
}
