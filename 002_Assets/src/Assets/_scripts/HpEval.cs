using System;
using UnityEngine;

// The player's health in Thapster mode: misses and bads drain it, hits heal it a little.
public class HpEval
{
	const float baseMaxHp = 100f;
	const float potionHp = 50f;

	float maxHp = baseMaxHp;
	float hp = baseMaxHp;
	float potionGiven;
	float lerp = 1f;
	int lerpFrame = -1;

	public event Action<HpEval> MaxHPUsed;

	public bool IsDead
	{
		get { return hp <= 0f; }
	}

	public bool IsHpFull
	{
		get { return hp >= maxHp; }
	}

	// The bar's value, eased toward the health once a frame.
	public float hpPercentLerp
	{
		get
		{
			if (lerpFrame != Time.frameCount)
			{
				lerpFrame = Time.frameCount;
				lerp = Mathf.Lerp(lerp, hp / maxHp, 0.2f);
			}
			return lerp;
		}
	}

	internal void Apply(EvalJudge judge)
	{
		if (!TheGame.IsThapsterMode || IsDead)
		{
			return;
		}
		switch (judge)
		{
			case EvalJudge.Miss:
				hp -= 8f;
				break;
			case EvalJudge.Bad:
				hp -= 4f;
				break;
			case EvalJudge.Cool:
				break;
			default:
				hp += 0.5f;
				break;
		}
		hp = Mathf.Clamp(hp, 0f, maxHp);
	}

	public void UseMaxHP()
	{
		maxHp = baseMaxHp * 1.5f;
		hp = maxHp;
		if (MaxHPUsed != null)
		{
			MaxHPUsed(this);
		}
	}

	public void UsePotion()
	{
		potionGiven = Mathf.Min(potionHp, maxHp - hp);
		hp += potionGiven;
	}

	public void RollbackPotion()
	{
		hp = Mathf.Max(hp - potionGiven, 0f);
		potionGiven = 0f;
	}

	public void Revive()
	{
		hp = maxHp;
	}
}
