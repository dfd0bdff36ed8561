using UnityEngine;

// The stage is a drum of radius TheGame.Lane_Radius turning about the x axis: lanes lie side by side along x,
// and a key's beat ahead of the hit line (at the top of the drum, the origin) is an angle away around it.
public static class LaneMath
{
	public const float LaneWidth = 1f;

	// Degrees of the drum per beat at the current speed.
	public static float DegreesPerBeat
	{
		get { return TheGame.Speed_Multiplier * TheGame.Speed_SongSpeed * 150f / TheGame.Lane_Radius; }
	}

	public static float GetX(float lane)
	{
		return lane * LaneWidth;
	}

	public static Vector3 GetKeyPosByAngle(float lane, float angle, float radiusBias)
	{
		float radius = TheGame.Lane_Radius + radiusBias;
		float rad = angle * Mathf.Deg2Rad;
		return new Vector3(GetX(lane), radius * Mathf.Cos(rad) - TheGame.Lane_Radius, radius * Mathf.Sin(rad));
	}

	public static Vector3 GetKeyPos(float lane, float beat, float radiusBias)
	{
		return GetKeyPosByAngle(lane, beat * DegreesPerBeat, radiusBias);
	}

	// A beat as whole degrees of the drum, the step in which chains are drawn.
	public static float GetQuantizedBeat(float beat)
	{
		return Mathf.Round(beat * DegreesPerBeat);
	}
}
