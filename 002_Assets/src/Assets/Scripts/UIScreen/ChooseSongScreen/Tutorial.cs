using UnityEngine;

// A menu tutorial: an overlay loaded from Resources/Tutorial/<type> whose steps each wait for the button named
// in stepTargets to Signal. A type is shown until it is saved as done: at once (save) or when its last step ends.
public class Tutorial : MonoBehaviour
{
    public string[] stepTargets;

    static Tutorial current;

    TutorialType type;
    int step;

    public static bool TryInject(TutorialType type, bool save = false)
    {
        if (current != null || IsDone(type))
            return false;
        GameObject overlay = Instantiate(Resources.Load<GameObject>("Tutorial/" + type));
        current = overlay.GetComponent<Tutorial>();
        current.type = type;
        MeldaniaAnalyticsTagManager.TrackEventTutorialStart(type);
        if (save)
            PlayerPrefSettings.WrapSetBool(DoneKey(type), true);
        return true;
    }

    // A button was pressed: when the current step waits for it, the tutorial moves on and takes the press.
    public static bool Signal(GameObject target, object data = null)
    {
        if (current == null || current.step >= current.stepTargets.Length || current.stepTargets[current.step] != target.name)
            return false;
        current.step++;
        if (current.step == current.stepTargets.Length)
            current.Finish();
        return true;
    }

    static bool IsDone(TutorialType type)
    {
        return PlayerPrefSettings.WrapGetBool(DoneKey(type), false);
    }

    static string DoneKey(TutorialType type)
    {
        return "Tutorial_" + type;
    }

    void Finish()
    {
        PlayerPrefSettings.WrapSetBool(DoneKey(type), true);
        MeldaniaAnalyticsTagManager.TrackEventTutorialEnd(type);
        Destroy(gameObject);
        current = null;
    }
}
