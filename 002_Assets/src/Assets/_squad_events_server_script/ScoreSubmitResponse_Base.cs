using System;

// The fields of the core/scsm answer read through JsonUtility.
[Serializable]
public class ScoreSubmitResponse_Base
{
	public string scoresVersion;
	public int expTotal;
	public int expGain;
	public int tcTotal;
	public int tcGain;
	public string accountGuardiansVersion;
	public string inventoryVersion;
	public bool isHatching;
	public bool eggJustHatched;
	public string hatchedGuardianInstanceId;
	public string themeProductId;
}
