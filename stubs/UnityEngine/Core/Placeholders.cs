// Stand-in for the Unity engine's serialized scene and prefab content, which does not ship: blank prefabs and
// assets fill what a scene root or a blank prefab serializes (with the values of a prefab the game ships as data,
// Prefabs/<Type>.json beside the program), and Instantiate copies a tree as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine.StandIn
{
	internal static class Placeholders
	{
		const int MaxDepth = 3;
		internal static readonly HashSet<Type> CoreTypes = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject) };

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && !CoreTypes.Contains(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute)))
						continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
						yield return f;
				}
			}
		}

		// How deep the placeholder being made sits below the scene root (a cycle of prefab fields stops at MaxDepth).
		[ThreadStatic] internal static int nesting;

		internal static void FillSerializedFields(object target, int depth)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				object value = Create(f.FieldType, f.Name, depth + 1);
				if (value != null)
					f.SetValue(target, value);
			}
			if (target is Component)
				ApplyPrefabData(target, LoadPrefabData(target.GetType()), depth);
		}

		// The serialized values of a prefab that the game ships as data: Prefabs/<Type>.json beside the program.
		static JObject LoadPrefabData(Type type)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Prefabs", type.Name + ".json");
			return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
		}

		static void ApplyPrefabData(object target, JObject data, int depth)
		{
			if (data == null)
				return;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				JToken value = data[f.Name];
				if (value == null)
					continue;
				Type element = f.FieldType.GetElementType();
				if (element != null && typeof(Component).IsAssignableFrom(element))
				{
					Array items = Array.CreateInstance(element, value.Count());
					for (int i = 0; i < items.Length; i++)
					{
						object item = Create(element, f.Name, depth + 1);
						ApplyPrefabData(item, (JObject)value[i], depth + 1);
						items.SetValue(item, i);
					}
					f.SetValue(target, items);
				}
				else
					f.SetValue(target, value.ToObject(f.FieldType));
			}
		}

		// A blank of the given type: a prefab for a GameObject or Component, a blank asset, an empty string,
		// array or list, or a new [Serializable] object; null where Unity would leave nothing.
		internal static object Create(Type type, string name, int depth)
		{
			if (type == typeof(string))
				return "";
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(type);
			if (type.IsAbstract || type.IsInterface || type.IsValueType || type.IsGenericTypeDefinition)
				return null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, true) { isPlaceholder = true };
				if (type == typeof(GameObject))
					return go;
				if (depth > MaxDepth)
					return null;
				int outer = nesting;
				nesting = depth;
				try
				{
					return go.AddComponent(type);
				}
				finally
				{
					nesting = outer;
				}
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type))
			{
				Object asset = (Object)New(type);
				asset.name = name;
				return asset;
			}
			if (type.IsDefined(typeof(SerializableAttribute)) && depth <= MaxDepth && type.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(type))
			{
				object o = Activator.CreateInstance(type);
				FillSerializedFields(o, depth);
				return o;
			}
			return null;
		}

		// A downloaded asset bundle: after Unity's "UnityFS" header, a bundle file of the stand-in lists its assets as JSON,
		// asset path -> {} for a texture, or for a prefab its components by type name with their serialized values.
		internal static AssetBundle ReadBundle(byte[] data)
		{
			AssetBundle bundle = new AssetBundle();
			int start = Array.IndexOf(data, (byte)'{');
			if (start < 0)
				return bundle;
			foreach (JProperty asset in JObject.Parse(System.Text.Encoding.UTF8.GetString(data, start, data.Length - start)).Properties())
			{
				string name = Path.GetFileNameWithoutExtension(asset.Name);
				if (!asset.Name.EndsWith(".prefab"))
				{
					bundle.Add(asset.Name, new Texture2D { name = name });
					continue;
				}
				GameObject prefab = new GameObject(name, true);
				foreach (JProperty component in ((JObject)asset.Value).Properties())
					ApplyPrefabData(prefab.AddComponent(Player.FindSceneType(component.Name)), (JObject)component.Value, 1);
				bundle.Add(asset.Name, prefab);
			}
			return bundle;
		}

		static object New(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(type);
			}
		}
	}

	internal static class Cloner
	{
		internal static GameObject CloneTree(GameObject source, Transform parent, bool worldPositionStays)
		{
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = CopyObject(source, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map.ToArray())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			}
			if (parent != null)
				copy.transform.SetParent(parent, worldPositionStays);
			Lifecycle.ActivateClone(copy);
			return copy;
		}

		static GameObject CopyObject(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, true)
			{
				layer = source.layer,
				tag = source.tag,
				isPlaceholder = source.isPlaceholder,
				activeSelfValue = source.activeSelfValue
			};
			map[source] = go;
			Transform st = source.transform;
			if (st is RectTransform)
				go.AddComponent(typeof(RectTransform));
			Transform t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (st is RectTransform srt)
			{
				RectTransform rt = (RectTransform)t;
				rt.anchorMin = srt.anchorMin;
				rt.anchorMax = srt.anchorMax;
				rt.pivot = srt.pivot;
				rt.sizeDelta = srt.sizeDelta;
			}
			foreach (Component c in source.components.Skip(1))
			{
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObject = go;
				if (c is Behaviour b)
					((Behaviour)cc).enabled = b.enabled;
				go.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in st.children)
				CopyObject(child.gameObject, map).transform.SetParent(t, false);
			return go;
		}

		// The serialized fields of scripts, and the whole state of the engine's own components.
		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Placeholders.SerializedFields(source.GetType()))
				f.SetValue(target, Map(f.GetValue(source), map));
			for (Type t = source.GetType(); t.Assembly == typeof(Object).Assembly && !Placeholders.CoreTypes.Contains(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsInitOnly)
						f.SetValue(target, Map(f.GetValue(source), map));
				}
			}
		}

		static object Map(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			object mapped;
			if (map.TryGetValue(value, out mapped))
				return mapped;
			if (value is Array array)
			{
				Array a = (Array)array.Clone();
				for (int i = 0; i < a.Length; i++)
					a.SetValue(Map(a.GetValue(i), map), i);
				return a;
			}
			if (value is IList list && value.GetType().IsGenericType && !(value is Object))
			{
				IList l = (IList)Activator.CreateInstance(value.GetType());
				foreach (object o in list)
					l.Add(Map(o, map));
				return l;
			}
			return value;
		}
	}
}
