// Stand-in for the Unity engine's player loop: frames, lifecycle messages, coroutines, Invoke, scenes and
// placeholders for absent scene and prefab content. Only the launcher and tests call Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class Player
	{
		static readonly List<GameObject> live = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<string> sceneNames = new List<string>();
		static string pendingScene;
		static AsyncOperation pendingOperation;
		static int pendingIO;

		public static Scene ActiveScene { get; private set; }
		public static bool QuitRequested { get; private set; }
		public static event Action<string> SceneLoaded;
		public static event Action<string> LogWritten;

		// Network requests in flight: while any runs, frames keep to real time so time-outs stay real.
		public static void BeginIO()
		{
			Interlocked.Increment(ref pendingIO);
		}

		public static void EndIO()
		{
			Interlocked.Decrement(ref pendingIO);
		}

		internal static void Log(string prefix, object message)
		{
			string line = prefix + message;
			Console.WriteLine(line);
			LogWritten?.Invoke(line);
		}

		internal static void Register(GameObject go)
		{
			live.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			live.Remove(go);
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			return live.Where(g => !g.isDestroyed).ToArray();
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void RequestScene(string name, AsyncOperation op)
		{
			pendingScene = name;
			pendingOperation = op;
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour b in Behaviours())
				Messages.Send(b, "OnApplicationQuit");
			// Quit only sends OnApplicationQuit and sets the flag that ends Run and RunUntil, so
			// every object stays live and enabled; Unity goes on to disable and destroy the
			// scene's objects after OnApplicationQuit.
			QuitRequested = true;
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(b => b.enabled && !b.isDestroyed)
				.OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0).ToArray();
		}

		public static void LoadScene(string name)
		{
			RequestScene(name, null);
			LoadPendingScene();
		}

		public static void Step()
		{
			if (pendingIO > 0)
				Thread.Sleep(16);
			Time.frameCount++;
			Time.unscaledTime += Time.unscaledDeltaTime;
			Time.time += Time.deltaTime;
			Lifecycle.RunStarts();
			// No FixedUpdate is ever sent in this stub, unlike Unity, which calls it on a fixed
			// timestep ahead of Update.
			foreach (MonoBehaviour b in Behaviours())
				Lifecycle.Call(b, "Update");
			Coroutines.Resume(false);
			Invokes.Run();
			Animator.RunPlaying();
			foreach (MonoBehaviour b in Behaviours())
				Lifecycle.Call(b, "LateUpdate");
			// OnGUI is sent once per frame here, while Unity calls it once for each GUI event, so
			// at least twice a frame.
			foreach (MonoBehaviour b in Behaviours())
				Messages.Send(b, "OnGUI");
			Coroutines.Resume(true);
			foreach (KeyValuePair<Object, float> d in destroys.ToArray())
			{
				if (d.Value <= Time.time)
				{
					destroys.Remove(d);
					Object.DestroyImmediate(d.Key);
				}
			}
			if (pendingScene != null)
				LoadPendingScene();
			InputFeed.EndFrame();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++)
				Step();
		}

		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !QuitRequested; i++)
			{
				if (condition())
					return true;
				Step();
			}
			return condition();
		}

		// Leaves a clean engine (no objects, no scene, time at zero) for the next test.
		public static void Reset()
		{
			// what an OnDestroy makes on the way (a kept runner made anew) goes too
			while (LiveObjects().Any(g => g.transform.parent == null))
			{
				foreach (GameObject go in LiveObjects().Where(g => g.transform.parent == null))
					go.DestroyNow();
			}
			live.Clear();
			destroys.Clear();
			Coroutines.all.Clear();
			Invokes.all.Clear();
			Animator.Clear();
			Lifecycle.pendingStart.Clear();
			pendingScene = null;
			pendingOperation = null;
			ActiveScene = new Scene();
			QuitRequested = false;
			Time.time = Time.unscaledTime = Time.levelLoadTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			PlayerPrefs.Reload();
			InputFeed.Clear();
		}

		static void LoadPendingScene()
		{
			string name = pendingScene;
			AsyncOperation op = pendingOperation;
			pendingScene = null;
			pendingOperation = null;
			foreach (GameObject go in LiveObjects().Where(g => g.transform.parent == null && !g.keptOnLoad))
				go.DestroyNow();
			if (!sceneNames.Contains(name))
				sceneNames.Add(name);
			// buildIndex is the order in which each name was first loaded, so the first scene
			// loaded gets 0; Unity takes the index from the build settings list instead.
			ActiveScene = new Scene { name = name, buildIndex = sceneNames.IndexOf(name) };
			Time.levelLoadTime = Time.time;
			Log("Scene: ", name);
			// A loaded scene holds only this root GameObject named after the scene, with at most
			// one MonoBehaviour, found by the type name with Init appended or else by the bare
			// name; Unity builds the objects saved in the scene instead.
			GameObject root = new GameObject(name);
			root.isPlaceholder = root.isScopeRoot = true;
			// the scene's bootstrap where the game has one (it makes the scene's object from its prefab)
			Type type = FindSceneType(name + "Init") ?? FindSceneType(name);
			if (type != null)
				root.AddComponent(type);
			if (op != null)
				op.isDone = true;
			foreach (MonoBehaviour b in Behaviours())
				Messages.Send(b, "OnLevelWasLoaded", ActiveScene.buildIndex);
			SceneLoaded?.Invoke(name);
		}

		internal static Type FindSceneType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic)
					continue;
				Type t = a.GetType(name, false);
				if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t))
					return t;
			}
			return null;
		}
	}

	// Finds and calls the engine's messages by name, private ones too; the most derived declaration wins.
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			MethodInfo[] found;
			if (cache.TryGetValue((type, name), out found))
				return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
				if (ms.Length > 0)
				{
					found = ms;
					break;
				}
			}
			cache[(type, name)] = found;
			return found;
		}

		internal static bool Has(object target, string name)
		{
			return Find(target.GetType(), name).Length > 0;
		}

		internal static object Call(object target, string name, object value)
		{
			MethodInfo[] ms = Find(target.GetType(), name);
			MethodInfo m = ms.FirstOrDefault(x => x.GetParameters().Length == (value == null ? 0 : 1)) ?? ms.FirstOrDefault();
			if (m == null)
				return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static bool Send(object target, string name, object value = null)
		{
			if (!Has(target, name))
				return false;
			object result = Call(target, name, value);
			if (result is IEnumerator routine && target is MonoBehaviour mb)
				Coroutines.Start(mb, routine, name);
			return true;
		}
	}

	internal static class Lifecycle
	{
		static readonly ConditionalWeakTable<MonoBehaviour, State> states = new ConditionalWeakTable<MonoBehaviour, State>();
		internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();

		class State
		{
			public bool awoken, enabledCalled, started;
		}

		static State Of(MonoBehaviour b)
		{
			return states.GetOrCreateValue(b);
		}

		internal static void Call(MonoBehaviour b, string message)
		{
			if (Of(b).started && !b.isDestroyed && b.isActiveAndEnabled)
				Messages.Send(b, message);
		}

		internal static List<Behaviour> ActiveBehaviours(GameObject go)
		{
			return Hierarchy.Descendants(go, true).SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.isActiveAndEnabled).ToList();
		}

		static void Awaken(GameObject root)
		{
			foreach (GameObject g in Hierarchy.Descendants(root, false).ToArray())
			{
				g.wasActivated = true;
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
					Awake(b);
			}
		}

		static void Awake(MonoBehaviour b)
		{
			State s = Of(b);
			if (s.awoken || b.isDestroyed)
				return;
			s.awoken = true;
			Messages.Send(b, "Awake");
		}

		static void Enable(MonoBehaviour b)
		{
			State s = Of(b);
			if (s.enabledCalled || !b.isActiveAndEnabled)
				return;
			s.enabledCalled = true;
			Messages.Send(b, "OnEnable");
			if (!s.started && !pendingStart.Contains(b))
				pendingStart.Add(b);
		}

		static void Disable(MonoBehaviour b)
		{
			State s = Of(b);
			if (!s.enabledCalled)
				return;
			s.enabledCalled = false;
			Messages.Send(b, "OnDisable");
		}

		// Components added while a tree of placeholders is filled, awoken once it is whole.
		static readonly List<Component> deferred = new List<Component>();

		internal static void RunDeferred()
		{
			while (Placeholders.filling == 0 && deferred.Count > 0)
			{
				Component c = deferred[0];
				deferred.RemoveAt(0);
				OnAdded(c);
			}
		}

		internal static void OnAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || c.isDestroyed || !c.gameObject.activeInHierarchy)
				return;
			if (Placeholders.filling > 0)
			{
				deferred.Add(c);
				return;
			}
			Awake(b);
			Enable(b);
		}

		internal static void ApplyActivation(GameObject go, List<Behaviour> before)
		{
			if (go.activeInHierarchy)
				Awaken(go);
			List<Behaviour> after = ActiveBehaviours(go);
			foreach (MonoBehaviour b in before.Except(after).OfType<MonoBehaviour>())
			{
				Disable(b);
				if (!b.gameObject.activeInHierarchy)
					Coroutines.Stop(b, c => true);
			}
			foreach (MonoBehaviour b in after.Except(before).OfType<MonoBehaviour>())
				Enable(b);
		}

		internal static void OnEnabledChanged(Behaviour c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || !c.gameObject.activeInHierarchy)
				return;
			if (b.enabled)
			{
				Awake(b);
				Enable(b);
			}
			else
				Disable(b);
		}

		internal static void OnDestroyed(Component c, bool wasActive)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null)
				return;
			Disable(b);
			if (Of(b).awoken)
				Messages.Send(b, "OnDestroy");
			Coroutines.Stop(b, x => true);
			Invokes.Cancel(b, null);
			pendingStart.Remove(b);
		}

		internal static void RunStarts()
		{
			foreach (MonoBehaviour b in pendingStart.ToArray())
			{
				if (b.isDestroyed)
				{
					pendingStart.Remove(b);
					continue;
				}
				if (!b.isActiveAndEnabled)
					continue;
				pendingStart.Remove(b);
				Of(b).started = true;
				Messages.Send(b, "Start");
			}
		}

		internal static void ActivateClone(GameObject root)
		{
			foreach (GameObject g in Hierarchy.Descendants(root, true))
			{
				g.isBlank = false;
				Player.Register(g);
			}
			if (!root.activeInHierarchy)
				return;
			foreach (GameObject g in Hierarchy.Descendants(root, false).ToArray())
			{
				g.wasActivated = true;
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
				{
					Awake(b);
					Enable(b);
				}
			}
		}
	}

	internal static class Hierarchy
	{
		internal static IEnumerable<GameObject> Descendants(GameObject go, bool includeInactive)
		{
			if (!includeInactive && !go.activeSelf)
				yield break;
			yield return go;
			foreach (Transform child in go.transform.children.ToArray())
			{
				foreach (GameObject g in Descendants(child.gameObject, includeInactive))
					yield return g;
			}
		}
	}
}
