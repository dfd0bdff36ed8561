// Stand-in for Unity's Animator: it keeps its parameters; nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		RuntimeAnimatorController controller;
		bool controllerSet;

		// On absent prefab content the controller the prefab named is a blank asset, as the other references there.
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get
			{
				if (!controllerSet && gameObject != null && (gameObject.isPlaceholder || gameObject.isBlank))
					runtimeAnimatorController = new RuntimeAnimatorController { name = name };
				return controller;
			}
			set { controller = value; controllerSet = true; }
		}

		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public void Play(string stateName) { }
	}
}
