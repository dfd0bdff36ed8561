// Stand-in for Unity's Animator: it keeps its parameters; nothing moves. A state played runs for its clip's length,
// then the clip's events reach the animator's object. The clips of a controller a scene holds ship as prefab data
// ("clips": {"State": length in seconds}).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly List<(Animator animator, AnimationClip clip, float end)> playing = new List<(Animator, AnimationClip, float)>();

		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		[SerializeField] Dictionary<string, float> clips;
		RuntimeAnimatorController controller;
		bool controllerSet;

		// On absent prefab content the controller the prefab named is a blank asset, as the other references there.
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get
			{
				if (!controllerSet && gameObject != null && (gameObject.isPlaceholder || gameObject.isBlank))
					runtimeAnimatorController = new RuntimeAnimatorController { name = name, animationClips = (clips ?? new Dictionary<string, float>()).Select(c => new AnimationClip { name = c.Key, length = c.Value }).ToArray() };
				return controller;
			}
			set { controller = value; controllerSet = true; }
		}

		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetFloat(string name, float value) => parameters[name] = value;

		public void Play(string stateName)
		{
			AnimationClip clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == stateName);
			if (clip == null)
				return;
			playing.Add((this, clip, Time.time + clip.length));
		}

		// Each frame: the clips that have run their length send their events.
		internal static void RunPlaying()
		{
			foreach (var p in playing.Where(p => Time.time >= p.end).ToArray())
			{
				playing.Remove(p);
				if (p.animator != null && p.animator.isActiveAndEnabled)
				{
					foreach (AnimationEvent e in p.clip.events)
						p.animator.gameObject.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		internal static void Clear()
		{
			playing.Clear();
		}
	}
}
