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
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace UnityEngine.StandIn
{
	internal static class Placeholders
	{
		internal static readonly HashSet<Type> CoreTypes = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject) };
		static readonly Regex PrefabName = new Regex("prefab|templ|_?ori$|Temp$", RegexOptions.IgnoreCase);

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

		// While a tree of placeholders is being filled, the components added to it wait for their Awake until the whole
		// tree is made, as Unity awakes a scene or a prefab's copy once it is loaded.
		[ThreadStatic] internal static int filling;
		[ThreadStatic] static List<Type> serializing;
		[ThreadStatic] static List<GameObject> prefabs;

		// Fills the serialized references that the holder's scene or prefab would hold.
		// Fields of one component that share a type hold distinct objects; a field that prefab data sets gets no blank.
		internal static void FillSerializedFields(object target, GameObject holder)
		{
			JObject data = target is Component ? LoadPrefabData(target.GetType()) : null;
			FieldInfo[] fields = SerializedFields(target.GetType()).ToArray();
			List<object> taken = fields.Select(f => f.GetValue(target)).Where(v => v != null).ToList();
			foreach (FieldInfo f in fields)
			{
				if (f.GetValue(target) != null || data?[f.Name] != null)
					continue;
				object value = Create(f.FieldType, f.Name, holder, fields.Count(g => g.FieldType == f.FieldType) > 1 ? taken : null);
				if (value != null)
					f.SetValue(target, value);
				taken.Add(value);
			}
			ApplyPrefabData(target, data, holder);
		}

		// The serialized values of a prefab that the game ships as data: Prefabs/<Type>.json beside the program.
		static JObject LoadPrefabData(Type type)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Prefabs", type.Name + ".json");
			return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
		}

		// A value names the components of the object it holds as {"Type": {values}}, an array several; a name the object
		// of that name in the same tree (nested ones too). "enabled" is a behaviour's own; "localPosition" and "name" are
		// its object's; "children" the objects it holds unnamed.
		static void ApplyPrefabData(object target, JObject data, GameObject holder)
		{
			if (data == null)
				return;
			if (target is Behaviour behaviour && data["enabled"] != null)
				behaviour.enabled = (bool)data["enabled"];
			if (target is Component placed && data["localPosition"] != null)
				placed.transform.localPosition = data["localPosition"].ToObject<Vector3>();
			if (target is Component renamed && data["name"] != null)
				renamed.gameObject.name = (string)data["name"];
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				JToken value = data[f.Name];
				if (value == null)
					continue;
				Type element = f.FieldType.GetElementType() ?? f.FieldType;
				bool unityObject = element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element);
				if (value.Type == JTokenType.String && unityObject)
				{
					GameObject named = Hierarchy.Descendants(holder.transform.root.gameObject, true).First(g => g.name == (string)value);
					f.SetValue(target, element == typeof(GameObject) ? named : named.GetComponent(element));
				}
				// a [Serializable] object's values one by one, so that a name in them finds the object of the tree (the
				// calls an event's scene wires)
				else if (unityObject || Nested(element, value))
				{
					JObject[] items = value is JArray ? value.Cast<JObject>().ToArray() : new[] { (JObject)value };
					Array objects = Array.CreateInstance(element, items.Length);
					for (int i = 0; i < items.Length; i++)
					{
						object o = unityObject ? Build(element, f.Name, items[i], holder) : New(element);
						if (!unityObject)
							ApplyPrefabData(o, items[i], holder);
						objects.SetValue(o, i);
					}
					f.SetValue(target, f.FieldType.IsArray ? objects : objects.GetValue(0));
				}
				else
					f.SetValue(target, value.ToObject(f.FieldType));
			}
			// "children": objects the holder holds that no field names (a grid's items), each a tree of its own, as a
			// nested prefab is
			if (target is Component && data["children"] is JArray children)
			{
				foreach (JObject child in children)
					Build(typeof(GameObject), child.Properties().First().Name, child, holder, true);
			}
		}

		// A [Serializable] object that is not an asset, a collection or a delegate (given as {values} where a value is)
		internal static bool Nested(Type type, JToken value = null)
		{
			return (value == null || (value is JArray a && a.Count > 0 ? a[0] : value).Type == JTokenType.Object) && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type);
		}

		static object Build(Type type, string name, JObject components, GameObject holder, bool nested = false)
		{
			// "prefab": false, scene content under a prefab's name; true, a prefab under another name
			bool asset = (bool?)components["prefab"] ?? PrefabName.IsMatch(name);
			GameObject go = NewObject(name, holder != null && !asset ? holder : null);
			go.isScopeRoot |= nested;
			// "active": false, an object inactive until the code shows it
			go.activeSelfValue = (bool?)components["active"] != false;
			Component first = null;
			filling++;
			try
			{
				// a component's values alone, or its object's components by type name
				bool values = type != typeof(GameObject) && components.Properties().All(p => ComponentType(p.Name) == null);
				foreach (JProperty component in values ? new[] { new JProperty("", components) } : components.Properties().Where(p => p.Name != "prefab" && p.Name != "active"))
				{
					Component c = go.AddComponent(values ? type : ComponentType(component.Name));
					ApplyPrefabData(c, (JObject)component.Value, go);
					if (first == null && type.IsInstanceOfType(c))
						first = c;
				}
			}
			finally
			{
				filling--;
			}
			Lifecycle.RunDeferred();
			return type == typeof(GameObject) ? go : first ?? go.GetComponent(type);
		}

		static Type ComponentType(string name)
		{
			return Player.FindSceneType(name) ?? Type.GetType("UnityEngine." + name + ", UnityEngine");
		}

		// A placeholder object: scene content is a child of its holder (live in a live scene), a prefab asset an inert
		// blank root of its own.
		static GameObject NewObject(string name, GameObject holder)
		{
			GameObject go = new GameObject(name, holder == null || holder.isBlank) { isPlaceholder = true, isScopeRoot = holder == null };
			if (holder != null)
				go.transform.SetParent(holder.transform, false);
			return go;
		}

		static GameObject ScopeOf(GameObject holder)
		{
			Transform scope = holder.transform;
			while (scope.parent != null && !scope.gameObject.isScopeRoot)
				scope = scope.parent;
			return scope.gameObject;
		}

		// Scene content that the holder's scene or prefab already holds: one object of the game's own type a tree, one
		// of the engine's for each field name (an audio source, a camera), and the object of that field name; a widget
		// (NGUI, Unity UI) is its holder's own. A nested tree (a prefab's copy, a child shipped as data) holds its own.
		static object Find(Type type, string name, GameObject holder, List<object> taken)
		{
			if (type.Assembly.GetName().Name.StartsWith("NGUI") || type.Namespace == "UnityEngine.UI")
				return null;
			bool own = type.Assembly != typeof(Object).Assembly && type != typeof(GameObject);
			GameObject scope = ScopeOf(holder);
			foreach (GameObject g in Hierarchy.Descendants(scope, true).Where(g => ScopeOf(g) == scope))
			{
				if (type == typeof(GameObject) && g.isPlaceholder && g.name == name)
					return g;
				if (!own && (!g.isPlaceholder || g.name != name))
					continue;
				Component c = g.components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.isDestroyed && taken?.Contains(x) != true);
				if (c != null)
					return c;
				if (!own)
					return g.AddComponent(type);
			}
			return null;
		}

		// A prefab cannot hold the scene object that makes copies of it: the code hands the copy its owner.
		static bool HoldsPrefab(Type owner, GameObject prefab)
		{
			foreach (FieldInfo f in SerializedFields(owner))
			{
				Type t = f.FieldType.GetElementType() ?? (f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType);
				if (PrefabName.IsMatch(f.Name) && !CoreTypes.Contains(t) && typeof(Component).IsAssignableFrom(t) && prefab.components.Any(c => t.IsInstanceOfType(c)))
					return true;
			}
			return false;
		}

		// A blank of the given type: a placeholder for a GameObject or Component, a blank asset, an empty string,
		// array or list, or a new [Serializable] object; null where Unity would leave nothing.
		internal static object Create(Type type, string name, GameObject holder, List<object> taken = null)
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
				if (PrefabName.IsMatch(name))
					holder = null;
				// a prefab that holds itself, at any depth, is the one being made
				GameObject making = prefabs?.FirstOrDefault(g => g.name == name);
				object found = holder != null ? Find(type, name, holder, taken) : making != null ? making.GetComponent(type) : null;
				if (found != null)
					return found;
				if (holder != null && holder.isBlank && HoldsPrefab(type, ScopeOf(holder)))
					return null;
				GameObject go = NewObject(name, holder);
				if (type == typeof(GameObject))
					return go;
				prefabs = prefabs ?? new List<GameObject>();
				prefabs.Add(go);
				try
				{
					return go.AddComponent(type);
				}
				finally
				{
					prefabs.Remove(go);
				}
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type))
			{
				Object asset = (Object)New(type);
				asset.name = name;
				return asset;
			}
			if (type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(type))
			{
				serializing = serializing ?? new List<Type>();
				if (serializing.Contains(type))
					return null;
				serializing.Add(type);
				try
				{
					object o = Activator.CreateInstance(type);
					FillSerializedFields(o, holder);
					return o;
				}
				finally
				{
					serializing.Remove(type);
				}
			}
			return null;
		}

		// A downloaded asset bundle: after Unity's "UnityFS" header, a bundle file of the stand-in lists its assets as JSON,
		// asset path -> {} for a texture (a sound by its extension), or for a prefab its components by type name with their
		// serialized values.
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
					bundle.Add(asset.Name, Regex.IsMatch(asset.Name, @"\.(wav|mp3|ogg)$") ? new AudioClip { name = name } : new Texture2D { name = name });
					continue;
				}
				GameObject prefab = (GameObject)Build(typeof(GameObject), name + "Prefab", (JObject)asset.Value, null);
				prefab.name = name;
				bundle.Add(asset.Name, prefab);
			}
			return bundle;
		}

		internal static object New(Type type)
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
			copy.isScopeRoot = true;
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
			// a [Serializable] object is the copy's own (an event and the calls it wires)
			if (Placeholders.Nested(value.GetType()))
			{
				object copy = map[value] = Placeholders.New(value.GetType());
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
