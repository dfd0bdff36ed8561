using UnityEngine;

// A serial code typed in and submitted to the server, which grants its reward once; SerialSubmit shows the answer.
// overrideBackScreen names the scene it was opened from.
public class SerialScreen : MonoBehaviour
{
    public static string overrideBackScreen;

    public BackButton backButton;
    public UIInput input;

    void Start()
    {
        backButton.allowFilter = (b) => { return !SerialSubmit.IsTransactioning; };
        if (!string.IsNullOrEmpty(overrideBackScreen))
        {
            backButton.screen = overrideBackScreen;
            overrideBackScreen = null;
        }
    }

    public void Submit()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ActivityView.Show(Locale.Strings.pleaseWait);
        SerialSubmit.Submit(input.text, (response) => ActivityView.Hide());
    }
}
