/// <summary>
/// Auto-trigger power-up with a fixed trigger priority of 1.
/// </summary>
public class AntiMiss : AutoTriggerPowerUp
{
	public override int TriggerPriority {
		get {
			return 1;
		}
	}
}
