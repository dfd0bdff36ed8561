using System;
using System.Collections.Generic;

// Keeps the window of keys and chains on screen: a key appears visibleBeats ahead of the current beat and
// disappears stayDelay seconds after its own time (a chain after its last key); both lists stay in beat order.
public class SequenceManager
{
	public Gameplay_Timer timer;

	public Action<int> KeyAppeared;
	public Action<int> KeyDisappearing;
	public Action<int> ChainAppeared;
	public Action<int> ChainDisappearing;

	public List<int> visibleKeys = new List<int>();
	public List<int> visibleChains = new List<int>();

	int nextKey;
	float lastVisibleBeats;
	float lastStayDelay;

	public void Update(float beat, float visibleBeats, float stayDelay)
	{
		lastVisibleBeats = visibleBeats;
		lastStayDelay = stayDelay;
		SequenceKeyMeta[] keys = SequenceData.keyMetas;
		float stayBeats = stayDelay / SequenceData.period;

		while (nextKey < keys.Length && keys[nextKey].beat <= beat + visibleBeats)
		{
			int i = nextKey++;
			int last = keys[i].isChained ? keys[i].endId : i;
			if (keys[last].beat < beat - stayBeats)
			{
				continue;
			}
			visibleKeys.Add(i);
			if (KeyAppeared != null)
			{
				KeyAppeared(i);
			}
			if (keys[i].IsRoot)
			{
				visibleChains.Add(i);
				if (ChainAppeared != null)
				{
					ChainAppeared(i);
				}
			}
		}

		while (visibleKeys.Count > 0 && SequenceData.keyMetas[visibleKeys[0]].beat < beat - stayBeats)
		{
			int i = visibleKeys[0];
			visibleKeys.RemoveAt(0);
			if (KeyDisappearing != null)
			{
				KeyDisappearing(i);
			}
		}

		for (int j = 0; j < visibleChains.Count; j++)
		{
			int i = visibleChains[j];
			if (SequenceData.keyMetas[SequenceData.keyMetas[i].endId].beat < beat - stayBeats)
			{
				visibleChains.RemoveAt(j--);
				if (ChainDisappearing != null)
				{
					ChainDisappearing(i);
				}
			}
		}
	}

	// Takes everything off screen and fills the window again from the timer's beat (after a seek or an edit).
	public void Reset()
	{
		while (visibleChains.Count > 0)
		{
			int i = visibleChains[0];
			visibleChains.RemoveAt(0);
			if (ChainDisappearing != null)
			{
				ChainDisappearing(i);
			}
		}
		while (visibleKeys.Count > 0)
		{
			int i = visibleKeys[0];
			visibleKeys.RemoveAt(0);
			if (KeyDisappearing != null)
			{
				KeyDisappearing(i);
			}
		}
		nextKey = 0;
		Update(timer.currentBeat, lastVisibleBeats, lastStayDelay);
	}
}
