using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Midi;
using UnityEngine;

// The level's notes, read from its MIDI sequence (the format MidiExporter writes): a note's time is its beat
// (ticks per quarter note), its pitch gives the lane (C major from C1) and, an octave up per chain, the chain;
// the velocity of a tap below 100 makes it a flick. Long gaps without notes are breaks.
public static class SequenceData
{
	static readonly int[] laneNotes = { 0, 2, 4, 5, 7, 9, 11 };
	const float breakMinLength = 8f;

	public static SequenceKeyMeta[] keyMetas = new SequenceKeyMeta[0];
	public static BreakTimeInfo[] breaks;
	public static float period = 0.5f;

	public static void Start()
	{
		keyMetas = new SequenceKeyMeta[0];
		breaks = null;
		period = 0.5f;
		SetNote.Apply(null);
	}

	public static void Stop()
	{
		Start();
	}

	public static void LoadMidi(byte[] midi, List<int> setNotes, bool isYoutube)
	{
		MidiFile file = new MidiFile(new MemoryStream(midi), false);
		float ticksPerBeat = file.DeltaTicksPerQuarterNote;
		List<KeyValuePair<NoteOnEvent, int>> notes = new List<KeyValuePair<NoteOnEvent, int>>();
		foreach (IList<MidiEvent> track in file.Events)
		{
			foreach (MidiEvent e in track)
			{
				NoteOnEvent note = e as NoteOnEvent;
				if (note != null && note.Velocity > 0)
				{
					notes.Add(new KeyValuePair<NoteOnEvent, int>(note, notes.Count));
				}
				else if (e is TempoEvent tempo)
				{
					period = tempo.MicrosecondsPerQuarterNote / 1000000f;
				}
			}
		}
		notes.Sort((a, b) => a.Key.AbsoluteTime != b.Key.AbsoluteTime ? a.Key.AbsoluteTime.CompareTo(b.Key.AbsoluteTime) : a.Value.CompareTo(b.Value));

		SequenceKeyMeta[] keys = new SequenceKeyMeta[notes.Count];
		int[] openChains = new int[9];
		for (int c = 0; c < openChains.Length; c++)
		{
			openChains[c] = -1;
		}
		int nextChain = 1;
		for (int i = 0; i < keys.Length; i++)
		{
			NoteOnEvent note = notes[i].Key;
			int octave = (note.NoteNumber - 24) / 12;
			keys[i].id = i;
			keys[i].beat = note.AbsoluteTime / ticksPerBeat;
			keys[i].value1 = Mathf.Max(Array.IndexOf(laneNotes, (note.NoteNumber - 24) % 12), 0);
			keys[i].parentId = keys[i].childId = keys[i].rootId = keys[i].endId = -1;
			if (octave < 1 || octave > 8)
			{
				keys[i].value2 = Mathf.Clamp(Mathf.RoundToInt((110 - note.Velocity) / 20f), 0, 5);
				continue;
			}
			// Chains are numbered 1 to 7 in turn: the expected number starts a new chain, another continues its own.
			int parent = openChains[octave];
			keys[i].isChained = true;
			if (parent == -1 || octave == nextChain)
			{
				keys[i].rootId = i;
				nextChain = octave % 7 + 1;
			}
			else
			{
				keys[i].rootId = keys[parent].rootId;
				keys[i].parentId = parent;
				keys[i].indexInChain = keys[parent].indexInChain + 1;
				keys[parent].childId = i;
			}
			openChains[octave] = i;
		}
		for (int i = keys.Length - 1; i >= 0; i--)
		{
			if (keys[i].isChained)
			{
				keys[i].endId = keys[i].childId == -1 ? i : keys[keys[i].childId].endId;
				keys[keys[i].rootId].chainKeysCount++;
				int parent = keys[i].parentId;
				int child = keys[i].childId;
				keys[i].hidden = parent != -1 && child != -1 && keys[parent].value1 == keys[i].value1 && keys[child].value1 == keys[i].value1;
			}
		}
		for (int i = 0; i < keys.Length; i++)
		{
			if (keys[i].isChained)
			{
				keys[i].chainKeysCount = keys[keys[i].rootId].chainKeysCount;
			}
		}
		keyMetas = keys;
		breaks = FindBreaks(isYoutube);
		SetNote.Apply(setNotes);
	}

	// Gaps of at least breakMinLength seconds, in sequence time; the intro of a video can be skipped.
	static BreakTimeInfo[] FindBreaks(bool isYoutube)
	{
		List<BreakTimeInfo> found = new List<BreakTimeInfo>();
		float last = 0f;
		for (int i = 0; i < keyMetas.Length; i++)
		{
			float time = keyMetas[i].beat * period;
			if (time - last >= breakMinLength)
			{
				found.Add(new BreakTimeInfo { startTime = last, endTime = time, skippable = isYoutube && found.Count == 0 && last == 0f });
			}
			last = Mathf.Max(last, keyMetas[keyMetas[i].isChained ? keyMetas[i].endId : i].beat * period);
		}
		return found.ToArray();
	}

	// The combo a key counts: one for a tap or flick, the chain's ticks for a chain's root, none for the rest of a chain.
	public static int GetComboUnits(SequenceKeyMeta[] keys, int keyId)
	{
		if (!keys[keyId].isChained)
		{
			return 1;
		}
		if (!keys[keyId].IsRoot)
		{
			return 0;
		}
		float range = keys[keys[keyId].endId].beat - keys[keyId].beat;
		return Math.Max(Mathf.CeilToInt(range / LineGameVis.chainComboFrequency) + 1, keys[keyId].chainKeysCount);
	}

	public static void ToggleMirror()
	{
		int lanes = TheGame.Lanes;
		for (int i = 0; i < keyMetas.Length; i++)
		{
			keyMetas[i].value1 = lanes - 1 - keyMetas[i].value1;
		}
	}
}
