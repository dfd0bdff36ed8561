/*
 * Holds inspector links to the timer and the visualiser, a back-screen name and switches for
 * several buttons. Its Start, Update and OnGUI bodies are empty.
 */
using UnityEngine;

public class Demo_BackButton : MonoBehaviour {

	public Gameplay_Timer timer;
	public LineGameVis lineGameVis;

	public string backScreen;

	public bool backButton = true;
	public bool autoButton = true;
	public bool pauseButton = true;
	public bool soundSpeedButton = true;
	public bool speedButton = true;
	public bool timingCorrectionButton = true;
	public bool reloadButton = true;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	float tmpMinorCorrection;
	/// <summary>
	/// NonSerialized keeps this public field out of Unity's saved data and the inspector.
	/// </summary>
	[System.NonSerialized]
	public bool isSetNotetoolOn = false;

	bool savingOffset = false;
	bool offsetChanged = false;
	
	void OnGUI()
	{
		
	}
}
