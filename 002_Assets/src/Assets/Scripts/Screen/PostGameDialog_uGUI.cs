using UnityEngine;

// The post-game dialog of the uGUI screens: GamePlayScreen hands it the finished song's record.
public class PostGameDialog_uGUI : MonoBehaviour {
	public static HitEval.EvalRecord cross_record;
}
