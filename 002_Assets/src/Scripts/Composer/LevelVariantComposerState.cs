/*
 * SerializeTo writes the active key count and difficulty, then the variant count, then each key
 * followed by its notes. DeserializeFrom reads them back in that same order and ignores version.
 */
using System.Collections.Generic;
using System.IO;

// The notes of each variant of the level, by "<keys>_<difficulty index>", and the variant being edited.
public class LevelVariantComposerState : IComposerState
{
	public int activeVariant_keyCount;
	public int activeVariant_difficulty;
	public Dictionary<string, LevelNotesCollection> variants = new Dictionary<string, LevelNotesCollection>();

	/// <summary>
	/// For example, key count 4 and difficulty 2 give "4_2", which is the key CacheActiveVariant
	/// stores under.
	/// </summary>
	public string ActiveVariant { get { return activeVariant_keyCount + "_" + activeVariant_difficulty; } }

	public int SerializeVersion
	{
		get { return 1; }
	}

	public void SerializeTo(BinaryWriter writer)
	{
		writer.Write(activeVariant_keyCount);
		writer.Write(activeVariant_difficulty);
		writer.Write(variants.Count);
		foreach (var variant in variants)
		{
			writer.Write(variant.Key);
			variant.Value.SerializeTo(writer);
		}
	}

	public void DeserializeFrom(BinaryReader reader, int version)
	{
		activeVariant_keyCount = reader.ReadInt32();
		activeVariant_difficulty = reader.ReadInt32();
		// The dictionary is cleared first, so a loaded state holds only the saved variants; if a
		// key repeats, its last notes win.
		variants.Clear();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; ++i)
			variants[reader.ReadString()] = LevelNotesCollection.DeserializeFrom(reader);
	}

	public object Clone()
	{
		// Each variant's collection is cloned rather than the dictionary being shared, so a
		// history step does not hold the live dictionary.
		var clone = new LevelVariantComposerState { activeVariant_keyCount = activeVariant_keyCount, activeVariant_difficulty = activeVariant_difficulty };
		foreach (var variant in variants)
			clone.variants[variant.Key] = variant.Value.Clone();
		return clone;
	}
}
