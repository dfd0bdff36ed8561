// Stand-in for Unity's UnityEvent and UnityAction: the calls the scene wires (a method by name on the scripts of an
// object, with the event's value where it takes one), then the listeners the code adds, run in order by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class PersistentCall
	{
		[SerializeField] GameObject m_Target;
		[SerializeField] string m_MethodName;

		internal void Invoke(object arg)
		{
			m_Target.SendMessage(m_MethodName, arg, SendMessageOptions.RequireReceiver);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] PersistentCall[] m_PersistentCalls = new PersistentCall[0];

		protected void InvokePersistent(object arg)
		{
			foreach (PersistentCall call in m_PersistentCalls)
				call.Invoke(arg);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }

		public void Invoke()
		{
			InvokePersistent(null);
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0);
			foreach (UnityAction<T0> call in listeners.ToArray())
				call(arg0);
		}
	}
}
