// Stand-in for Unity's Camera: holds its settings and converts points with real projection maths; renders nothing.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		float? aspectValue;

		public float depth { get; set; }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public Rect pixelRect
		{
			get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
			set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
		}
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect { get => aspectValue ?? (pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f); set => aspectValue = value; }

		public void Render() { }

		// Camera space: x right, y up, z forward (depth in world units); screen z is that depth.
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float hh = HalfHeight(l.z), hw = hh * aspect;
			Rect r = pixelRect;
			return new Vector3(r.x + (l.x / hw * 0.5f + 0.5f) * r.width, r.y + (l.y / hh * 0.5f + 0.5f) * r.height, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Rect r = pixelRect;
			float hh = HalfHeight(s.z), hw = hh * aspect;
			Vector3 l = new Vector3(((s.x - r.x) / r.width - 0.5f) * 2f * hw, ((s.y - r.y) / r.height - 0.5f) * 2f * hh, s.z);
			return transform.position + transform.rotation * l;
		}
		float HalfHeight(float z) => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
	}
}
