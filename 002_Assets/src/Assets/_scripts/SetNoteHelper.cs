using System.Collections.Generic;

// Set notes are kept as a flat list of key ids, two per group: the group's first and last key.
public static class SetNoteHelper
{
	public static List<int> Deserialize(string raw)
	{
		List<int> setNotes = new List<int>();
		foreach (string item in StringList.Decode(raw))
		{
			setNotes.Add(int.Parse(item.Trim()));
		}
		return setNotes;
	}

	// Groups in key order, by their first key.
	public static void Sort(List<int> setNotes)
	{
		List<KeyValuePair<int, int>> groups = new List<KeyValuePair<int, int>>();
		for (int i = 0; i + 1 < setNotes.Count; i += 2)
		{
			groups.Add(new KeyValuePair<int, int>(setNotes[i], setNotes[i + 1]));
		}
		groups.Sort((a, b) => a.Key.CompareTo(b.Key));
		setNotes.Clear();
		foreach (KeyValuePair<int, int> g in groups)
		{
			setNotes.Add(g.Key);
			setNotes.Add(g.Value);
		}
	}

	// Whole pairs of existing keys, each group in order and none overlapping the next.
	public static bool IsValid(List<int> setNotes)
	{
		if (setNotes.Count % 2 != 0)
		{
			return false;
		}
		List<int> sorted = new List<int>(setNotes);
		Sort(sorted);
		for (int i = 0; i < sorted.Count; i += 2)
		{
			if (sorted[i] < 0 || sorted[i + 1] >= SequenceData.keyMetas.Length || sorted[i] > sorted[i + 1])
			{
				return false;
			}
			if (i >= 2 && sorted[i] <= sorted[i - 1])
			{
				return false;
			}
		}
		return true;
	}
}
