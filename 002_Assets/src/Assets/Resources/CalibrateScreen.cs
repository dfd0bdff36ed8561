using UnityEngine;

// The tap calibration: after Begin a beat sounds every period seconds and the user taps along; Finish keeps the
// taps' mean lateness as the touch delay (at most MAX_TOUCH_DELAY ms), Reset clears it. overrideBackScreen names
// the scene it was opened from.
public class CalibrateScreen : MonoBehaviour
{
    public static string overrideBackScreen;

    public BackButton backButton;
    public UILabel touchDelayLabel;
    public AudioSource beatSound;
    public float period = 0.5f;

    float startTime = -1f;
    int beats;
    float lateness;
    int taps;

    void Start()
    {
        if (!string.IsNullOrEmpty(overrideBackScreen))
        {
            backButton.screen = overrideBackScreen;
            overrideBackScreen = null;
        }
        ShowDelay();
    }

    void Update()
    {
        if (startTime < 0f)
            return;
        int beat = (int)((Time.time - startTime) / period);
        if (beat > beats)
        {
            beats = beat;
            beatSound.Play();
        }
    }

    public void Begin()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        startTime = Time.time;
        beats = 0;
        lateness = 0f;
        taps = 0;
    }

    public void Tap()
    {
        if (startTime < 0f)
            return;
        float phase = (Time.time - startTime) % period;
        lateness += phase > period / 2f ? phase - period : phase;
        taps++;
    }

    public void Finish()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        if (taps == 0)
            return;
        Calibrate.TouchDelay = Mathf.Clamp(lateness / taps, 0f, Calibrate.MAX_TOUCH_DELAY / 1000f);
        Calibrate.WasCalibrated = true;
        startTime = -1f;
        ShowDelay();
    }

    public void Reset()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        Calibrate.Reset();
        startTime = -1f;
        ShowDelay();
    }

    void ShowDelay()
    {
        touchDelayLabel.text = Locale.Strings.touchDelay + " " + Mathf.RoundToInt(Calibrate.TouchDelay * 1000f) + " ms";
    }
}
