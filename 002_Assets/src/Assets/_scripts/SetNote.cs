/*
 * Tracks set-note groups, which are runs of keys given as pairs of first and last key ids. Apply
 * tags each key with its group and sums the combo units each group needs. HitEval's Record then
 * passes every judgement on a tagged key to Eval, which keeps a record and combo for each group.
 * Eval fails a group on a Miss or Bad and pays the bonus once its judgements reach the needed
 * count. Events let the display follow each of these steps.
 */
using System;
using System.Collections.Generic;

// Set notes (Thapster mode's fever): runs of keys that pay a bonus when all are hit without a bad or a miss.
public static class SetNote
{
	public class SetNoteGroup
	{
		public int id;
		public bool started;
		public bool finished;
		public HitEval.EvalRecord record = new HitEval.EvalRecord();
		public int maxComboCount;
		public DerpInt result_completionBonus;
		public DerpInt result_performanceBonus;
		internal int combo;
	}

	public class SetNoteGroups
	{
		readonly SetNoteGroup[] groups;

		public bool IsDead { get; set; }

		internal SetNoteGroups(int count)
		{
			// Slot 0 is an unused group, so that group ids map straight to array indices; Count
			// leaves it out.
			groups = new SetNoteGroup[count + 1];
			for (int i = 0; i < groups.Length; i++)
			{
				groups[i] = new SetNoteGroup { id = i };
			}
		}

		// Groups count from 1; 0 means no group.
		public SetNoteGroup this[int groupId]
		{
			get { return groups[groupId]; }
		}

		internal int Count
		{
			get { return groups.Length - 1; }
		}
	}

	const int completionBonusPerCombo = 100;
	const int performanceBonusPerMarvelous = 50;

	public static event Action<SetNoteGroup> OnStart;
	public static event Action<SetNoteGroup> OnSuccess;
	public static event Action<SetNoteGroup> OnFail;
	public static event Action<SetNoteGroup> OnEval;
	public static event Action OnReset;

	public static SetNoteGroups Current = new SetNoteGroups(0);

	public static int MaxBonus
	{
		get
		{
			int bonus = 0;
			for (int i = 1; i <= Current.Count; i++)
			{
				// The most a group can pay: 100 per unit for completion, plus 50 per unit if every
				// unit is Marvelous.
				bonus += Current[i].maxComboCount * (completionBonusPerCombo + performanceBonusPerMarvelous);
			}
			return bonus;
		}
	}

	// Marks the keys of each group (pairs of first and last key id) and starts the groups afresh; null clears them.
	public static void Apply(List<int> setNotes)
	{
		int count = setNotes == null ? 0 : setNotes.Count / 2;
		SetNoteGroups groups = new SetNoteGroups(count);
		// The death flag is carried over when the groups are rebuilt, so a dead run still earns no
		// bonus.
		groups.IsDead = Current.IsDead;
		SequenceKeyMeta[] keys = SequenceData.keyMetas;
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i].setNoteGroupId = 0;
		}
		for (int g = 1; g <= count; g++)
		{
			// Ids are clamped to the sequence's range, and a trailing odd id is dropped by the
			// halving above.
			int last = Math.Min(setNotes[g * 2 - 1], keys.Length - 1);
			for (int i = Math.Max(setNotes[g * 2 - 2], 0); i <= last; i++)
			{
				keys[i].setNoteGroupId = g;
				groups[g].maxComboCount += SequenceData.GetComboUnits(keys, i);
			}
		}
		Current = groups;
		if (OnReset != null)
		{
			OnReset();
		}
	}

	// A judgement in a group: returns the bonus it earns (when it completes the group).
	internal static int Eval(int groupId, int keyId, EvalJudge judge)
	{
		SetNoteGroup group = Current[groupId];
		if (group.finished)
		{
			return 0;
		}
		if (!group.started)
		{
			group.started = true;
			if (OnStart != null)
			{
				OnStart(group);
			}
		}
		group.record.Add(judge);
		group.combo = (judge == EvalJudge.Miss || judge == EvalJudge.Bad) ? 0 : group.combo + 1;
		if (group.combo > group.record.maxcombo)
		{
			group.record.maxcombo = group.combo;
		}
		if (OnEval != null)
		{
			OnEval(group);
		}
		if (judge == EvalJudge.Miss || judge == EvalJudge.Bad)
		{
			group.finished = true;
			if (OnFail != null)
			{
				OnFail(group);
			}
			return 0;
		}
		if (group.record.Judged < group.maxComboCount)
		{
			return 0;
		}
		group.finished = true;
		group.result_completionBonus = group.maxComboCount * completionBonusPerCombo;
		group.result_performanceBonus = group.record.marvelous * performanceBonusPerMarvelous;
		if (OnSuccess != null)
		{
			OnSuccess(group);
		}
		// Example: 20 units with 15 Marvelous pay 2000 + 750 = 2750. After a death the result is
		// still set and announced, but 0 is paid.
		return Current.IsDead ? 0 : group.result_completionBonus + group.result_performanceBonus;
	}
}
