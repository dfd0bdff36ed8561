using UnityEngine;

// The fields of tailtransformer, the half of the partial class that its UnityScript conversion left behind.
public partial class tailtransformer
{
	public float Speed;
	private float timetemp;
	private bool targeted;
	private Vector3 target;
}
