// Stand-in for the Unity engine's coroutine scheduler and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal bool done;
	}
}

namespace UnityEngine.StandIn
{
	internal static class Coroutines
	{
		internal static readonly List<Coroutine> all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
			c.stack.Push(routine);
			all.Add(c);
			Advance(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in all.Where(x => x.owner == (object)owner && match(x)).ToArray())
			{
				c.done = true;
				all.Remove(c);
			}
		}

		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
					c.stack.Clear();
				}
				if (!more)
				{
					if (c.stack.Count > 0)
						c.stack.Pop();
					if (c.stack.Count == 0)
					{
						c.done = true;
						all.Remove(c);
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested && !(current is CustomYieldInstruction))
				{
					c.stack.Push(nested);
					continue;
				}
				c.waitingOn = current;
				if (current is WaitForSeconds w)
					c.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object w = c.waitingOn;
			if (w is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= c.resumeAt;
			if (w is CustomYieldInstruction custom)
				return !custom.keepWaiting;
			if (w is AsyncOperation op)
				return op.isDone;
			if (w is Coroutine other)
				return other.done;
			return true;
		}

		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in all.ToArray())
			{
				if (c.done || c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy)
					continue;
				bool ready;
				try
				{
					ready = Ready(c, endOfFrame);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop(c.owner, x => x == c);
					continue;
				}
				if (ready)
					Advance(c);
			}
		}
	}

	internal static class Invokes
	{
		internal class Entry
		{
			public MonoBehaviour owner;
			public string method;
			public float at, repeat;
		}

		internal static readonly List<Entry> all = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
		{
			all.Add(new Entry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			all.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static void Run()
		{
			foreach (Entry e in all.ToArray())
			{
				if (e.owner.isDestroyed)
				{
					all.Remove(e);
					continue;
				}
				if (Time.time < e.at || !all.Contains(e))
					continue;
				if (e.repeat > 0f)
					e.at += e.repeat;
				else
					all.Remove(e);
				Messages.Call(e.owner, e.method, null);
			}
		}
	}
}
