/*
 * Judges taps by timing and keeps the play record, the combo, the score and, through HpEval, the
 * health. A tap's distance in beats is turned into seconds with SequenceData.period and matched
 * against the windows. Every recorded judgement, from a tap, a chain tick or a key that passed,
 * goes through Record, which updates the counts, combo, points, health, set-note bonus and score
 * in that order. The score is MaxBaseScore times points over the sequence's maximum combo, plus
 * the set-note bonus.
 */
global using Rank = HitEval.Rank;
using System;
using UnityEngine;

// Judges taps against the notes' timing, keeps the record (counts, combo, score) and the health.
public class HitEval : MonoBehaviour
{
	/// <summary>
	/// The base score of a run whose points equal the maximum combo; the set-note bonus comes on
	/// top.
	/// </summary>
	public const int MaxBaseScore = 1000000;

	// Timing windows in seconds, closest first (Marvelous only counts in Thapster mode).
	static readonly float[] windows = { 0.03f, 0.06f, 0.11f, 0.17f, 0.24f };

	public enum Rank
	{
		Undefined,
		None,
		F,
		E,
		D,
		C,
		B,
		A,
		S,
		SS,
		SSS
	}

	[Serializable]
	public class EvalRecord
	{
		public DerpInt score;
		public DerpInt maxcombo;
		public DerpInt marvelous;
		public DerpInt perfect;
		public DerpInt great;
		public DerpInt cool;
		public DerpInt bad;
		public DerpInt miss;
		internal bool dead;

		internal int Judged
		{
			get { return marvelous + perfect + great + cool + bad + miss; }
		}

		internal void Add(EvalJudge judge)
		{
			switch (judge)
			{
				case EvalJudge.Marvelous: marvelous++; break;
				case EvalJudge.Perfect: perfect++; break;
				case EvalJudge.Great: great++; break;
				case EvalJudge.Cool: cool++; break;
				case EvalJudge.Bad: bad++; break;
				default: miss++; break;
			}
		}

		/// <summary>
		/// Weights each judgement (Marvelous 1, Perfect 1 or 0.9 in Thapster mode, Great 0.7, Cool
		/// 0.4, Bad 0.1, Miss 0) and averages over all judged. Example outside Thapster mode: 8
		/// perfect and 2 great give (8 + 1.4) / 10 = 0.94, rank A.
		/// </summary>
		public float ComputeAccuracy(bool isThapsterMode)
		{
			int judged = Judged;
			if (judged == 0)
			{
				return 0f;
			}
			float points = marvelous + perfect * (isThapsterMode ? 0.9f : 1f) + great * 0.7f + cool * 0.4f + bad * 0.1f;
			return points / judged;
		}

		public Rank GetRank(bool isThapsterMode)
		{
			if (Judged == 0)
			{
				return Rank.None;
			}
			return dead ? Rank.F : GetRank(ComputeAccuracy(isThapsterMode));
		}

		/// <summary>
		/// Thresholds are checked from the top, and only exactly 1 reaches SSS: 0.97 gives S and
		/// 0.49 gives F.
		/// </summary>
		public static Rank GetRank(float accuracy)
		{
			if (accuracy >= 1f) return Rank.SSS;
			if (accuracy >= 0.98f) return Rank.SS;
			if (accuracy >= 0.95f) return Rank.S;
			if (accuracy >= 0.9f) return Rank.A;
			if (accuracy >= 0.8f) return Rank.B;
			if (accuracy >= 0.7f) return Rank.C;
			if (accuracy >= 0.6f) return Rank.D;
			if (accuracy >= 0.5f) return Rank.E;
			return Rank.F;
		}
	}

	public EvalRecord record = new EvalRecord();
	public HpEval hpEval = new HpEval();
	public ComboDrawerScript comboDrawer;
	public NumberDrawer scoreDrawer;
	public AutoTriggerPowerUpGroup autoTriggers;

	MaxScoreInfo max;
	int combo;
	float points;
	int bonus;
	bool suspectedHack;
	bool isDead;

	public MaxScoreInfo maxScore
	{
		get
		{
			if (max == null || max.keys != SequenceData.keyMetas)
			{
				max = new MaxScoreInfo(SequenceData.keyMetas);
			}
			return max;
		}
	}

	public bool IsAllCombo
	{
		get { return record.Judged > 0 && record.miss == 0 && record.bad == 0; }
	}

	public bool IsAllPerfect
	{
		get { return IsAllCombo && record.great == 0 && record.cool == 0; }
	}

	public bool IsAllMarvelous
	{
		get { return IsAllPerfect && record.perfect == 0; }
	}

	public bool IsSuspectedHack
	{
		get { return suspectedHack; }
	}

	// Dead and playing on as a ghost: the score is submitted as a death.
	public bool IsDead
	{
		get { return isDead; }
		// Keeps three flags together: record.dead makes the rank F, and the set notes' flag
		// withholds their bonus.
		set
		{
			isDead = value;
			record.dead = value;
			SetNote.Current.IsDead = value;
		}
	}

	/// <summary>
	/// Outside Thapster mode the loop starts at the second window, so Perfect is the closest
	/// judgement. Example with period 0.5: a beatAway of 0.04 is 0.02 s, which is Marvelous in
	/// Thapster mode and Perfect otherwise; anything beyond 0.24 s is Miss.
	/// </summary>
	public EvalJudge GetJudge(float beatAway)
	{
		float time = Mathf.Abs(beatAway * SequenceData.period);
		for (int i = TheGame.IsThapsterMode ? 0 : 1; i < windows.Length; i++)
		{
			if (time <= windows[i])
			{
				return (EvalJudge)i;
			}
		}
		return EvalJudge.Miss;
	}

	// A tap or flick on a key: Miss means out of the windows, and nothing is recorded.
	public EvalJudge Eval(ref SequenceKeyMeta key, float beatAway, bool flick)
	{
		// TouchDelay is in seconds, so dividing it by the period turns it into beats before it is
		// added.
		EvalJudge judge = GetJudge(beatAway + Calibrate.TouchDelay / SequenceData.period);
		if (judge == EvalJudge.Miss)
		{
			return judge;
		}
		if (autoTriggers != null)
		{
			autoTriggers.TryProtect(TheGame.IsThapsterMode, judge, out judge);
		}
		Record(ref key, judge, false);
		return judge;
	}

	// Records a judgement decided by the caller: a chain's combo tick, or a key that passed unhit (autoMiss, which items may save).
	public EvalJudge Eval(ref SequenceKeyMeta key, EvalJudge judge, bool flick, bool chain, bool firstCombo, bool autoMiss, bool makeFake)
	{
		if (autoMiss && autoTriggers != null)
		{
			autoTriggers.TryProtect(TheGame.IsThapsterMode, judge, out judge);
		}
		Record(ref key, judge, makeFake);
		return judge;
	}

	// A chain that is lost: its remaining combo ticks are misses.
	public void SetMissEval(ref SequenceKeyMeta root)
	{
		// comboCount is advanced before each miss so that the loop stops at totalCombo; a chain
		// already at its total records nothing.
		while (root.chain.comboCount < root.chain.totalCombo)
		{
			root.chain.comboCount++;
			Record(ref root, EvalJudge.Miss, false);
		}
	}

	void Record(ref SequenceKeyMeta key, EvalJudge judge, bool makeFake)
	{
		record.Add(judge);
		// Miss and Bad break the combo; maxcombo only ever grows here.
		combo = (judge == EvalJudge.Miss || judge == EvalJudge.Bad) ? 0 : combo + 1;
		if (combo > record.maxcombo)
		{
			record.maxcombo = combo;
		}
		// A fake judgement counts in the record and the combo but adds no points.
		if (!makeFake)
		{
			points += judge == EvalJudge.Miss ? 0f : judge == EvalJudge.Marvelous ? 1f : judge == EvalJudge.Perfect ? (TheGame.IsThapsterMode ? 0.9f : 1f) : judge == EvalJudge.Great ? 0.7f : judge == EvalJudge.Cool ? 0.4f : 0.1f;
		}
		hpEval.Apply(judge);
		if (key.setNoteGroupId != 0)
		{
			bonus += SetNote.Eval(key.setNoteGroupId, key.id, judge);
		}
		UpdateScore();
		if (comboDrawer != null)
		{
			comboDrawer.Set(combo);
		}
	}

	void UpdateScore()
	{
		// At least 1, so an empty sequence does not divide by zero. Example: 200 units and 150.7
		// points give 753500, plus the bonus.
		int units = Math.Max(maxScore.GetMaxCombo(TheGame.IsThapsterMode), 1);
		record.score = Mathf.RoundToInt(MaxBaseScore * points / units) + bonus;
		if (scoreDrawer != null)
		{
			scoreDrawer.SetNumber(record.score);
		}
	}

	void ForceAll(EvalJudge judge)
	{
		// Every unit is put under one judgement and points are set to the full maximum, so the
		// base score becomes MaxBaseScore; the combo is left to ForceSetCombo.
		int units = maxScore.GetMaxCombo(TheGame.IsThapsterMode);
		record.marvelous = judge == EvalJudge.Marvelous ? units : 0;
		record.perfect = judge == EvalJudge.Perfect ? units : 0;
		record.great = record.cool = record.bad = record.miss = 0;
		points = units;
		UpdateScore();
	}

	public void ForceAllThapster()
	{
		ForceAll(EvalJudge.Marvelous);
	}

	public void ForceAllPerfect()
	{
		ForceAll(EvalJudge.Perfect);
	}

	public void ForceSetCombo(int combo)
	{
		this.combo = combo;
		record.maxcombo = combo;
	}

	// Nothing may count past the sequence's maximum; more than that can only come from tampering.
	public void EnsureNotOverMax(bool isThapsterMode)
	{
		// Clamps the combo and the score back to their limits and flags the run; the judgement
		// counts themselves stay as they are.
		int units = maxScore.GetMaxCombo(isThapsterMode);
		if (record.Judged > units || record.maxcombo > units || record.score > MaxBaseScore + SetNote.MaxBonus)
		{
			suspectedHack = true;
			record.maxcombo = Math.Min(record.maxcombo, units);
			record.score = Math.Min(record.score, MaxBaseScore + SetNote.MaxBonus);
		}
	}
}
