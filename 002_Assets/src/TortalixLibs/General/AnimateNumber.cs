/*
 * Counts a label's number from a start value to an end value after a delay, for either an NGUI
 * UILabel or a Unity UI Text. The static Animate methods replace any counter already on the
 * label's object with a new component. The private setup stores the values and writes the start
 * text, then Update drives the wait and the count each frame. Once the end value is shown, the
 * component destroys itself and leaves the label in place.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class AnimateNumber : MonoBehaviour
{
	UILabel label;
	UI.Text labelText;
	bool useNewUI = false;
	int start;
	int end;
	float waittime;
	float runtime;
	string digitformat;
	string prefix;
	bool started = false;
	float timecount = 0.0f;
	int lastdiv = -1;
	
	public static void Animate(UILabel label, int start, int end, float waittime,
	                           float runtime, float waitalpha, int mindigits, string prefix)
	{
		// Removing an earlier counter stops two components from writing to the same label.
		AnimateNumber old = label.gameObject.GetComponent<AnimateNumber>();
		if (old != null) {
			GameObject.Destroy(old);
		}
		
		AnimateNumber an = label.gameObject.AddComponent<AnimateNumber>();
		an.PRIVATE_Animate (label, start, end, waittime, runtime, waitalpha, mindigits, prefix);
	}

	public static void Animate(UI.Text label, int start, int end, float waittime,
	                           float runtime, float waitalpha, int mindigits, string prefix)
	{
		AnimateNumber old = label.gameObject.GetComponent<AnimateNumber>();
		if (old != null) {
			GameObject.Destroy(old);
		}
		
		AnimateNumber an = label.gameObject.AddComponent<AnimateNumber>();
		an.PRIVATE_Animate (label, start, end, waittime, runtime, waitalpha, mindigits, prefix);
	}
	
	private void PRIVATE_Animate(UILabel label, int start, int end, float waittime,
	                             float runtime, float waitalpha, int mindigits, string prefix)
	{
		useNewUI = false;
		this.label = label;
		this.start = start;
		this.end = end;
		this.waittime = waittime;
		this.runtime = runtime;
		this.prefix = prefix;
		
		// The format has one zero per minimum digit: mindigits 3 gives "000", so 7 shows as "007".
		// With mindigits 0 the format stays null and the number prints plainly.
		for (int i = 0; i < mindigits; i ++) {
			digitformat = digitformat + "0";
		}
		
		label.text = prefix + start.ToString(digitformat);
		 // The label keeps this alpha during the wait and is set to full opacity when the wait
		 // ends.
		 label.alpha = waitalpha;
	}
	private void PRIVATE_Animate(UI.Text label, int start, int end, float waittime,
	                             float runtime, float waitalpha, int mindigits, string prefix)
	{
		useNewUI = true;
		labelText = label;
		this.start = start;
		this.end = end;
		this.waittime = waittime;
		this.runtime = runtime;
		this.prefix = prefix;
		
		for (int i = 0; i < mindigits; i ++) {
			digitformat = digitformat + "0";
		}
		
		label.text = prefix + start.ToString(digitformat);
	}
	
	void Update()
	{
		// useNewUI, set by whichever setup ran, chooses which label type is updated.
		if (useNewUI)
			UpadetWithText ();
		else
			UpdateWithUILable ();
	}
	
	void UpdateWithUILable()
	{
		if (!started) {
			timecount = timecount + Time.deltaTime;
			if (timecount >= waittime) {
				// Clamping to waittime makes the count start from rate 0, however far the last
				// frame overshot the wait.
				timecount = waittime;
				label.alpha = 1.0f;
				// When start equals end, the count is skipped: the end value is shown and the
				// component removed right after the wait.
				if (start == end) {
					label.text = prefix + end.ToString(digitformat);
					GameObject.Destroy(this);
					return;
				} else {
					started = true;
				}
			}
		}
		
		if (started) {
			timecount = timecount + Time.deltaTime;
			// Example: start 0, end 100, runtime 2, and one second after the wait give rate 0.5
			// and t 50. The cast truncates toward zero, so counting down from 100 to 0 at rate
			// 0.33 gives t 67. A runtime of zero makes rate infinite once any time passes, so the
			// end value shows at once.
			float rate = (timecount - waittime) / runtime;
			int t = start + (int)((end - start) * rate);
			if (rate >= 1.0f) {
				label.text = prefix + end.ToString(digitformat);
				GameObject.Destroy(this);
			} else {
				// The text changes only when time enters a new 0.05-second slot, which allows at
				// most about twenty updates a second.
				int thisdiv = (int)(timecount / 0.05f);
				if (thisdiv != lastdiv) {
					label.text = prefix + t.ToString(digitformat);
					lastdiv = thisdiv;
				}
			}
		}
	}
	
	void UpadetWithText()
	{
		if (!started) {
			timecount = timecount + Time.deltaTime;
			if (timecount >= waittime) {
				timecount = waittime;
				if (start == end) {
					labelText.text = prefix + end.ToString(digitformat);
					GameObject.Destroy(this);
					return;
				} else {
					started = true;
				}
			}
		}
		
		// These are the same steps as the UILabel path, without the alpha change.
		if (started) {
			timecount = timecount + Time.deltaTime;
			float rate = (timecount - waittime) / runtime;
			int t = start + (int)((end - start) * rate);
			if (rate >= 1.0f) {
				labelText.text = prefix + end.ToString(digitformat);
				GameObject.Destroy(this);
			} else {
				int thisdiv = (int)(timecount / 0.05f);
				if (thisdiv != lastdiv) {
					labelText.text = prefix + t.ToString(digitformat);
					lastdiv = thisdiv;
				}
			}
		}
	}
}
