// Stand-in for Unity's ParticleSystem: nothing is emitted.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component { }
}
