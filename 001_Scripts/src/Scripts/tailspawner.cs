/*
 * Spawns a copy of ObjectSpawn every SpawnRate seconds at a random X/Y offset within AreaSpawnSize
 * of this object, destroying each copy LifetimeSpaned seconds later.
 */
using UnityEngine;

[System.Serializable]
public partial class tailspawner : MonoBehaviour {
	public tailspawner() {
		SpawnRate = 0.2F;
		AreaSpawnSize = 20;
		LifetimeSpaned = 3;
	}
	public virtual void Start()
	{
	}
	
	public virtual void Update()
	{
		// Resetting timetemp after each spawn allows at most one spawn per frame, even if
		// SpawnRate is shorter than a frame.
		if(Time.time>=(timetemp+SpawnRate))
		{
			Transform Temp=(Transform) Object.Instantiate(ObjectSpawn,(this.transform.position+new Vector3(Random.Range(-AreaSpawnSize,AreaSpawnSize),Random.Range(-AreaSpawnSize,AreaSpawnSize),(float)0)),Quaternion.identity);
			Object.Destroy(Temp.gameObject,LifetimeSpaned);
			timetemp=Time.time;
		}
	}
	
	public virtual void Main()
	{
	}
}
