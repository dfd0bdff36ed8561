/*
 * Start loads the step texts from the locale in play order and shows the first. Each Next moves on
 * one text. The press after the last text asks AchievementCompleteDialogNewUI to complete the
 * achievement, and its callback goes home whatever justCompleted is. The confirm panel covers the
 * steps only while the achievement is still incomplete. Accept only hides that panel, while Skip
 * goes home at once without the achievement.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// The basic-gameplay tutorial: its steps one after another, then the Tutorial_BasicGamePlay achievement and home.
// While the achievement is still to be had, the tutorial is first offered (confirm) and may be skipped.
public class TutorialScreen : MonoBehaviour
{
    const string AchievementId = "Tutorial_BasicGamePlay";

    public GameObject confirm;
    public UILabel stepLabel;

    string[] steps;
    int step;

    void Start()
    {
        LocaleStrings s = Locale.Strings;
        steps = new string[]
        {
            s.BasicGameplayTutorial_StepA1_1, s.BasicGameplayTutorial_StepA1_2, s.BasicGameplayTutorial_StepA1_3, s.BasicGameplayTutorial_StepA1_4,
            s.BasicGameplayTutorial_StepA2, s.BasicGameplayTutorial_StepA3,
            s.BasicGameplayTutorial_StepB1_1, s.BasicGameplayTutorial_StepB1_2, s.BasicGameplayTutorial_StepB1_3, s.BasicGameplayTutorial_StepB1_4, s.BasicGameplayTutorial_StepB1_5,
            s.BasicGameplayTutorial_StepB2,
            s.BasicGameplayTutorial_StepC1_1, s.BasicGameplayTutorial_StepC1_2, s.BasicGameplayTutorial_StepC1_3, s.BasicGameplayTutorial_StepC1_4, s.BasicGameplayTutorial_StepC1_5,
            s.BasicGameplayTutorial_StepC2,
            s.BasicGameplayTutorial_StepD1_1, s.BasicGameplayTutorial_StepD1_2, s.BasicGameplayTutorial_StepD1_3, s.BasicGameplayTutorial_StepD1_4, s.BasicGameplayTutorial_StepD1_5,
            s.BasicGameplayTutorial_StepD2
        };
        stepLabel.text = steps[0];
        // A player who already has the achievement goes straight to the steps, with no offer and
        // no suggest event.
        bool offered = !AccountAchievementsTable.Instance.IsCompleted(AchievementId);
        confirm.SetActive(offered);
        if (offered)
        {
            MeldaniaAnalyticsTagManager.TrackEventTutorial1stSuggest();
        }
    }

    public void Accept()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        MeldaniaAnalyticsTagManager.TrackEventTutorial1stAccept();
        confirm.SetActive(false);
    }

    public void Skip()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
        MeldaniaAnalyticsTagManager.TrackEventTutorial1stSkip();
        GoHome();
    }

    public void Next()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        // With 24 texts, steps 0 to 23 are shown, and the 24th press reaches 24 and ends the
        // tutorial.
        step++;
        if (step < steps.Length)
        {
            stepLabel.text = steps[step];
            return;
        }
        AchievementCompleteDialogNewUI.TryComplete(AchievementId, AchievementId, Locale.Strings.AchievementDialog_tutorialComplete, null, (justCompleted) => GoHome());
    }

    void GoHome()
    {
        // The home scene loads only after the two-second fade has finished.
        ScreenFader.FadeIn(2f, () =>
        {
            SceneManager.LoadScene(typeof(HomeScreen).Name);
        });
    }
}
