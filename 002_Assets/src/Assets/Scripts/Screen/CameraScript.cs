using System.Collections.Generic;
using UnityEngine;

// A camera of the play field: it fades in at the start, out for breaks and at the end (through the black cover
// in front of it), and carries the Sudden and Hidden effectors that mask the far or near part of the lanes.
public class CameraScript : MonoBehaviour {
	const float fadeSpeed = 1f;
	const float breakFadeMargin = 1.5f;

	public Camera cameraObj;
	public Gameplay_Timer timer;
	public Material fadeCover;
	public GameObject suddenEffectorPrefab;
	public GameObject hiddenEffectorPrefab;

	[System.NonSerialized]
	public bool fadingInDone;

	readonly List<BreakTimeInfo> breaks = new List<BreakTimeInfo>();
	float visibility;
	bool fadingOut;

	public void ScheduleBreaktime(BreakTimeInfo info) {
		breaks.Add(info);
	}

	public void FadeOut(bool immediate) {
		fadingOut = true;
		if (immediate) {
			visibility = 0f;
			Apply();
		}
	}

	public void AppendSuddenEffector() {
		Append(suddenEffectorPrefab);
	}

	public void AppendHiddenEffector() {
		Append(hiddenEffectorPrefab);
	}

	void Append(GameObject prefab) {
		GameObject effector = Instantiate(prefab);
		effector.transform.parent = cameraObj.transform;
		effector.transform.localPosition = prefab.transform.localPosition;
		effector.transform.localRotation = prefab.transform.localRotation;
	}

	bool InBreak {
		get {
			float time = timer.currentBeat * SequenceData.period;
			foreach (BreakTimeInfo b in breaks) {
				if (time > b.startTime + breakFadeMargin && time < b.endTime - breakFadeMargin) {
					return true;
				}
			}
			return false;
		}
	}

	void Update() {
		float target = fadingOut || InBreak ? 0f : 1f;
		visibility = Mathf.MoveTowards(visibility, target, Time.deltaTime * fadeSpeed);
		if (visibility >= 1f) {
			fadingInDone = true;
		}
		Apply();
	}

	void Apply() {
		fadeCover.color = new Color(0f, 0f, 0f, 1f - visibility);
	}
}
