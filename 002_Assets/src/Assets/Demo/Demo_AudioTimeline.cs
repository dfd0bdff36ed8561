/*
 * Draws a full-width slider over the gameplay timer's elapsed time, with a box labelled mm:ss that
 * follows the slider's position. Dragging more than 0.1 seconds moves the media and the timer
 * together and sets a flag. LateUpdate then resets the sequence manager, after the frame's updates
 * have run.
 */
using UnityEngine;
using System;

/// <summary>
/// press play to show an horizontal slider to view the current playback position
/// of the timer (delay start, in audio, delay end).
/// It could move the position of timer.time_lapse
/// </summary>
public class Demo_AudioTimeline : MonoBehaviour {
	public Gameplay_Timer timer;
	public LineGameVis lineGameVis;
	
	int minutes = -1;
	int seconds = -1;
	string timeString;
	
	void LateUpdate()
	{
		if (needReset) {
			lineGameVis.seqManager.Reset();
			needReset = false;
		}
	}
	
	bool needReset = false;
	
	public void SetAudioTime(float time)
	{
		// Media time leaves out the start delay, so a slider value of 5 with delay_start 2 moves
		// the media to 3.
		timer.Media.OverrideTime(time - timer.delay_start);
		timer.time_lapse = time;
		needReset = true;
	}
	
	void OnGUI()
	{
		if(timer.Media.IsReady) {
			
			float prev_time_lapse = timer.time_lapse;
			float new_time_lapse = GUILayout.HorizontalSlider(timer.time_lapse, 0, timer.time_total, GUILayout.Width(Screen.width)); 
			
			if(Mathf.Abs(prev_time_lapse - new_time_lapse) > 0.1f) {
				SetAudioTime(new_time_lapse);
			}
			
			float slider_val = timer.time_lapse / timer.time_total;
			
			int new_minutes = -1;
			int new_seconds = -1;
			
			if (timer.period_delaystart)
			{
				new_minutes = 0;
				new_seconds = 0;
			} 
			else if (timer.period_delayend)
			{
				TimeSpan time = TimeSpan.FromSeconds((double)timer.Media.Length);
				new_minutes = time.Minutes;
				new_seconds = time.Seconds;
			}
			else if (timer.period_inaudio)
			{
				TimeSpan time = TimeSpan.FromSeconds((double)timer.Media.Time);
				new_minutes = time.Minutes;
				new_seconds = time.Seconds;
			}
			
			// The label string is rebuilt only when the minute or second changes, so it isn't
			// built on every OnGUI call.
			if(new_minutes != minutes || new_seconds != seconds) {
				timeString = new_minutes.ToString("00") + ":" + new_seconds.ToString("00");
				minutes = new_minutes;
				seconds = new_seconds;
			}
			
			GUI.Box(new Rect(Screen.width * slider_val - 40, 10, 80, 30), timeString);
			
			

		}
	}
}
