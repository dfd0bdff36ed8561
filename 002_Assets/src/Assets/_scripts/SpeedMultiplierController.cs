using System;
using System.Collections.Generic;

// The notes' speed, in steps of 0.5 within the selected set; an item may fix it for a song.
// Applied at once to TheGame.Speed_Multiplier when autoApply is on, else when Apply is called.
public class SpeedMultiplierController
{
	public enum SpeedMultiplierSet
	{
		OneToFour,
		OneToFive
	}

	const float step = 0.5f;

	readonly bool autoApply;
	readonly List<Action<float, float, bool>> listeners = new List<Action<float, float, bool>>();
	float chosenSpeed = 1f;
	float? fixedSpeed;

	public SpeedMultiplierSet SelectedSet { get; private set; }

	public SpeedMultiplierController(bool autoApply)
	{
		this.autoApply = autoApply;
	}

	public float CurrentSpeed
	{
		get { return fixedSpeed ?? chosenSpeed; }
	}

	float MaxSpeed
	{
		get { return SelectedSet == SpeedMultiplierSet.OneToFive ? 5f : 4f; }
	}

	public void SetUp(SpeedMultiplierSet set, float speed)
	{
		SelectedSet = set;
		Change(() => chosenSpeed = Math.Min(Math.Max(speed, 1f), MaxSpeed));
	}

	public void RegisterListener(Action<float, float, bool> listener)
	{
		listeners.Add(listener);
		listener(CurrentSpeed, CurrentSpeed, fixedSpeed.HasValue);
	}

	public void UnRegisterListener(Action<float, float, bool> listener)
	{
		listeners.Remove(listener);
	}

	public void SpeedUp()
	{
		if (!fixedSpeed.HasValue)
		{
			Change(() => chosenSpeed = Math.Min(chosenSpeed + step, MaxSpeed));
		}
	}

	public void SpeedDown()
	{
		if (!fixedSpeed.HasValue)
		{
			Change(() => chosenSpeed = Math.Max(chosenSpeed - step, 1f));
		}
	}

	public void FixSpeed(float speed)
	{
		Change(() => fixedSpeed = speed);
	}

	public void UnfixSpeed()
	{
		Change(() => fixedSpeed = null);
	}

	public void Apply()
	{
		TheGame.Speed_Multiplier = CurrentSpeed;
	}

	// Ends the controller: listeners go, and the speed the player chose (not an item's) stays.
	public void Reset()
	{
		listeners.Clear();
		if (autoApply && fixedSpeed.HasValue)
		{
			TheGame.Speed_Multiplier = chosenSpeed;
		}
		fixedSpeed = null;
	}

	void Change(Action change)
	{
		float old = CurrentSpeed;
		change();
		if (autoApply)
		{
			Apply();
		}
		foreach (Action<float, float, bool> listener in listeners.ToArray())
		{
			listener(old, CurrentSpeed, fixedSpeed.HasValue);
		}
	}
}
