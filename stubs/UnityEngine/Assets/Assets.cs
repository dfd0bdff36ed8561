// Stand-ins for Unity's asset types (sprites, materials, shaders, clips, fonts, text, animation clips, bundles): blank assets that hold their values.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		internal Sprite() { texture = new Texture2D(); rect = new Rect(0f, 0f, texture.width, texture.height); }

		public Texture2D texture { get; }
		public Rect rect { get; }
	}

	public class Shader : Object
	{
		internal Shader() { }

		// The project's shaders are not shipped: any name finds a blank shader of that name.
		public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader { name = name };
	}

	public class Material : Object
	{
		internal Material() { shader = new Shader(); }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name; shader = source.shader; color = source.color;
			mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale;
		}

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
	}

	// Holds the length only: there is no audio to hold.
	public sealed class AudioClip : Object
	{
		internal AudioClip() { }

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
	}

	public sealed class Font : Object
	{
		internal Font() { }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

		public byte[] bytes => (byte[])data.Clone();
		public string text => new UTF8Encoding(false).GetString(data, Bom, data.Length - Bom);
		int Bom => data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
		public override string ToString() => text;
	}

	public sealed class AnimationEvent
	{
		public string functionName = "";
		public string stringParameter = "";
		public float time;
	}

	public sealed class AnimationClip : Object
	{
		readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

		public float length { get; internal set; }
		public AnimationEvent[] events => eventList.ToArray();
		public void AddEvent(AnimationEvent evt) => eventList.Add(evt);
	}

	public class RuntimeAnimatorController : Object
	{
		internal RuntimeAnimatorController() { }
		public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
	}

	// A downloaded bundle holds, by asset name, the assets its file lists (see Placeholders.ReadBundle).
	public sealed class AssetBundle : Object
	{
		readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();
		bool unloaded;

		internal AssetBundle() { }
		internal void Add(string assetName, Object asset) => assets.Add(new KeyValuePair<string, Object>(assetName, asset));

		// As in Unity, a name matches the full asset path or its file name without extension, ignoring case.
		static bool Match(string key, string n) => string.Equals(key, n, StringComparison.OrdinalIgnoreCase) || string.Equals(System.IO.Path.GetFileNameWithoutExtension(key), n, StringComparison.OrdinalIgnoreCase);
		IEnumerable<Object> Find(string name, Type type)
		{
			if (unloaded) yield break;
			foreach (var a in assets)
				if ((name == null || Match(a.Key, name)) && a.Value != null && type.IsInstanceOfType(a.Value)) yield return a.Value;
		}

		public bool Contains(string name) => Find(name, typeof(Object)).GetEnumerator().MoveNext();
		public Object LoadAsset(string name) => LoadAsset<Object>(name);
		public T LoadAsset<T>(string name) where T : Object { foreach (Object o in Find(name, typeof(T))) return (T)o; return null; }
		public Object[] LoadAllAssets() => LoadAllAssets<Object>();
		public T[] LoadAllAssets<T>() where T : Object => new List<Object>(Find(null, typeof(T))).ConvertAll(o => (T)o).ToArray();
		public void Unload(bool unloadAllLoadedObjects)
		{
			unloaded = true;
			if (unloadAllLoadedObjects) foreach (var a in assets) if (a.Value != null) Destroy(a.Value);
		}
	}
}
