/// <summary>
/// Auto-trigger power-up with a fixed trigger priority of 0.
/// </summary>
public class AutoMarvelous : AutoTriggerPowerUp
{
	public override int TriggerPriority {
		get {
			return 0;
		}
	}
}
