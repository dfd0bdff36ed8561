// Stand-in for Unity's Animator: it keeps its parameters; nothing moves. A state played runs for its clip's length,
// then the clip's events reach the animator's object. The clips of a controller a scene holds ship as prefab data
// ("clips": {"State": length in seconds}).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly List<KeyValuePair<Animator, AnimationClip>> playing = new List<KeyValuePair<Animator, AnimationClip>>();
		static readonly List<float> ends = new List<float>();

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
			playing.Add(new KeyValuePair<Animator, AnimationClip>(this, clip));
			ends.Add(Time.time + clip.length);
		}

		// Each frame: the clips that have run their length send their events.
		internal static void RunPlaying()
		{
			for (int i = 0; i < playing.Count; i++)
			{
				if (Time.time < ends[i])
					continue;
				KeyValuePair<Animator, AnimationClip> p = playing[i];
				playing.RemoveAt(i);
				ends.RemoveAt(i--);
				if (p.Key != null && p.Key.isActiveAndEnabled)
				{
					foreach (AnimationEvent e in p.Value.events)
						p.Key.gameObject.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		internal static void Clear()
		{
			playing.Clear();
			ends.Clear();
		}
	}
}
