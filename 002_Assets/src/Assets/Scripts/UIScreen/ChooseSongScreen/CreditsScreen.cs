using UnityEngine;

// The credits, opened from the home menu: the game's fan page and store review, and back home.
public class CreditsScreen : MonoBehaviour
{
    public BackButton backButton;

    void Start()
    {
        backButton.screen = typeof(HomeScreen).Name;
    }

    public void Facebook()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ExternalApp.OpenFanpage(Social.FanpageOpenGraphId, null);
    }

    public void Review()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ExternalApp.OpenReview(() => { }, () => { });
    }
}
