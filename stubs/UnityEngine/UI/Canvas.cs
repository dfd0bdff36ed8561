// Stand-in for Unity's Canvas: holds its camera, render mode and sorting settings, draws nothing.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceCamera = 1,
		WorldSpace
	}

	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public RenderMode renderMode { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
	}
}
