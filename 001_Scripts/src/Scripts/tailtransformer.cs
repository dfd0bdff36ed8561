/*
 * Steers this object toward a randomly picked target point and moves it forward at Speed units per
 * second.
 */
using UnityEngine;

[System.Serializable]
public partial class tailtransformer : MonoBehaviour {
	public tailtransformer() {
		Speed = 1;
	}
	public virtual void Start()
	{
	}
	
	public virtual void Update()
	{
		if(!targeted)
		{
			if(Time.time>=(timetemp+0.5F))
			{
				// Integer Range excludes its maximum, so X and Y fall in -100..99, while Z is
				// fixed at -100.
				target=new Vector3((float)Random.Range(-100,100),(float)Random.Range(-100,100),(float)-100);
				timetemp=Time.time;
				targeted=true;
			}
		}
		Quaternion lookat=Quaternion.LookRotation(target-this.transform.position);
		// At 60 fps this is 10 × 0.0167 ≈ 0.17 of the remaining turn per frame, and the cap of 1
		// makes long frames face the target at once.
		float stepsize=Mathf.Min(10*Time.deltaTime,(float)1);
		this.transform.rotation=Quaternion.Lerp(this.transform.rotation,lookat,stepsize);
		this.transform.position=this.transform.position+this.transform.forward*Speed*Time.deltaTime;
	}
	
	public virtual void Main()
	{
	}
}
