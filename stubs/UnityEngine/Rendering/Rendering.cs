// Stand-in for Unity's UnityEngine.Rendering enums.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
	public enum ReflectionProbeUsage { Off, BlendProbes }
}
