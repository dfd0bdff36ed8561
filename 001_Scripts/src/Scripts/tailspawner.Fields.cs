using UnityEngine;

// The fields of tailspawner, the half of the partial class that its UnityScript conversion left behind.
public partial class tailspawner
{
	public float SpawnRate;
	public float AreaSpawnSize;
	public float LifetimeSpaned;
	public Transform ObjectSpawn;
	private float timetemp;
}
