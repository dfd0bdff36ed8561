// Stand-in for the Unity engine's GameObject: components, activation, messages and lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool keptOnLoad;
		// A blank prefab: inert, gets no messages until Instantiate makes a live copy.
		internal bool isBlank;
		// Stands for absent scene or prefab content: GetComponent adds what it lacks.
		internal bool isPlaceholder;
		// The root of a scene or of a prefab or its copy: the placeholders below it are one tree's content.
		internal bool isScopeRoot;
		internal bool wasActivated;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool blank)
		{
			this.name = name;
			isBlank = blank;
			components.Add(new Transform { gameObject = this });
			if (!blank)
			{
				Player.Register(this);
				wasActivated = true;
			}
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept here, where Unity accepts only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is kept here, where Unity throws for a tag not defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }
		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				if (isDestroyed)
					return false;
				for (Transform t = transform; t != null; t = t.parent)
				{
					if (!t.gameObject.activeSelfValue || t.gameObject.isBlank)
						return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value || isDestroyed)
				return;
			List<Behaviour> before = Lifecycle.ActiveBehaviours(this);
			activeSelfValue = value;
			Lifecycle.ApplyActivation(this, before);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
			{
				if (componentType == typeof(RectTransform) && !(transform is RectTransform))
				{
					RectTransform rt = new RectTransform { gameObject = this };
					rt.CopyFrom(transform);
					components[0] = rt;
				}
				return transform;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (isBlank || isPlaceholder)
			{
				Placeholders.filling++;
				try
				{
					Placeholders.FillSerializedFields(c, this);
				}
				finally
				{
					Placeholders.filling--;
				}
			}
			Lifecycle.OnAdded(c);
			Lifecycle.RunDeferred();
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.isDestroyed)
					return c;
			}
			if (isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				return AddComponent(type);
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component found = Hierarchy.Descendants(this, includeInactive).SelectMany(g => g.components).FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);
			if (found == null && isPlaceholder)
				return GetComponent(type);
			return found;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			// This walk includes components on inactive parents, where Unity's
			// GetComponentInParent without includeInactive skips inactive objects.
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.isDestroyed);
				if (c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c is T && !c.isDestroyed).Cast<T>().ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Hierarchy.Descendants(this, includeInactive).SelectMany(g => g.components).Where(c => c is T && !c.isDestroyed).Cast<T>().ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (isDestroyed || isBlank)
				return;
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour && !c.isDestroyed)
					received |= Messages.Send(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject root in Player.LiveObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
				{
					Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
					if (parts.Length == 1)
						return root;
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			return Player.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array here (and null from
			// FindGameObjectWithTag), where Unity throws.
			return Player.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		internal override void DestroyNow()
		{
			if (isDestroyed)
				return;
			Transform[] children = transform.children.ToArray();
			foreach (Transform child in children)
				child.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (Component c in components.ToArray())
				Lifecycle.OnDestroyed(c, wasActive);
			if (transform.parent != null)
				transform.parent.children.Remove(transform);
			base.DestroyNow();
			foreach (Component c in components)
				c.isDestroyed = true;
			Player.Unregister(this);
		}
	}

}
