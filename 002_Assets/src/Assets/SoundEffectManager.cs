using UnityEngine;

// The menu sound effects, one clip per SFXLocation; GlobalManager makes one that lasts the whole run.
public class SoundEffectManager : MonoBehaviour {
    public enum SFXLocation {
        ButtonMain,
        ButtonTab,
        ButtonBack,
        ButtonStart,
        ButtonArrow,
        ButtonPlay,
        ButtonShop
    }

    public AudioClip[] audioClips;

    void Awake() {
        DontDestroyOnLoad(gameObject);
    }

    public AudioClip GetAudioClip(int location) {
        return location < audioClips.Length ? audioClips[location] : null;
    }
}
