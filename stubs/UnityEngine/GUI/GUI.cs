// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin): draws nothing; buttons are never pressed and fields return their input.
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name { get; set; } = "";
		public TextAnchor alignment { get; set; }
		public float fixedWidth { get; set; }

		public GUIStyle() { }
		// Takes the settings of the current skin's style of that name.
		public GUIStyle(string styleName) : this(GUI.skin.GetStyle(styleName)) { }
		/// <summary>
		/// Copies only these three settings, where Unity's copy constructor takes every setting of
		/// the other style.
		/// </summary>
		public GUIStyle(GUIStyle other) { name = other.name; alignment = other.alignment; fixedWidth = other.fixedWidth; }
	}

	public sealed class GUISkin : ScriptableObject
	{
		public Font font { get; set; }
		public GUIStyle box { get; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
		public GUIStyle label { get; } = new GUIStyle { name = "label" };
		public GUIStyle button { get; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
		public GUIStyle verticalScrollbar { get; } = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle verticalScrollbarThumb { get; } = new GUIStyle { name = "verticalscrollbarthumb" };

		/// <summary>
		/// Searches only these five styles and throws when none matches, where Unity's GetStyle
		/// also searches the skin's other and custom styles and, on no match, logs a warning and
		/// returns an error style.
		/// </summary>
		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { box, label, button, verticalScrollbar, verticalScrollbarThumb })
				if (string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
			throw new System.ArgumentException("Unable to find style '" + styleName + "' in skin '" + name + "'");
		}
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public class GUI
	{
		static GUISkin skinValue;

		public delegate void WindowFunction(int id);

		public static GUISkin skin { get => skinValue ??= ScriptableObject.CreateInstance<GUISkin>(); set => skinValue = value; }
		public static bool enabled { get; set; } = true;

		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		// The window's contents run as in Unity (nothing is drawn); the window stays where it was put.
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			func?.Invoke(id);
			return clientRect;
		}
		public static void DragWindow(Rect position) { }
	}

	public class GUILayout
	{
		/// <summary>
		/// Each option here drops the size it was given.
		/// </summary>
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();
		public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption();
		public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption();

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) => false;
		public static string TextField(string text, params GUILayoutOption[] options) => text;
		public static string TextArea(string text, params GUILayoutOption[] options) => text;
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
	}
}
