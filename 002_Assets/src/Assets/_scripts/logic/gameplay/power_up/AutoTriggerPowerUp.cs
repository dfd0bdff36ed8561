/*
 * Base for power-ups that fire on their own a limited number of times: InitializeMaxTrigger sets
 * the budget, and each successful TryTrigger spends one.
 */
using System;

public abstract class AutoTriggerPowerUp : PowerUp
{
	internal AutoTriggerPowerUpGroup parent;

	public event Action<AutoTriggerPowerUp> Triggered;
	public abstract int TriggerPriority { get; }
	public bool AutoTriggerEnabled { get; set; }
	public DerpInt MaxTriggerCount { get; private set; }
	public DerpInt TriggerSpent { get { return (Int32)MaxTriggerCount - (Int32)triggerLeft; } }
	public DerpInt TriggerLeft { get { return triggerLeft; } }
	private DerpInt triggerLeft;

	public void InitializeMaxTrigger(DerpInt maxTriggers)
	{
		MaxTriggerCount = maxTriggers;
		triggerLeft = maxTriggers;
	}

	internal DerpBool TryTrigger()
	{
		if (!AutoTriggerEnabled) {
			return false;
		}

		// Fails when triggering is disabled or the budget is spent. Example: a budget of 3 leaves
		// 1 after two triggers, and TriggerSpent then reads 2.
		if (triggerLeft <= 0) {
			return false;
		}

		triggerLeft--;
		return true;
	}

	public override string ToString ()
	{
		return string.Format ("[" + GetType().Name + ": TriggerPriority={0}, MaxTriggerCount={1}, TriggerSpent={2}, TriggerLeft={3}]", TriggerPriority, MaxTriggerCount, TriggerSpent, TriggerLeft);
	}
}
