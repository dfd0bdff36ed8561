/*
 * LoadAndPlayThemeSong builds the hidden player only on its first call and otherwise just
 * reapplies the volume setting. StopAndUnloadThemeSong tears the player down so a later load
 * rebuilds it. The static setters do nothing while no player exists. Update multiplies the volume
 * setting by a fade factor that moves toward 0 or 1.
 */
using UnityEngine;

// The menus' theme music: one player kept across scenes, replaying the song at the BGM volume setting;
// FadeOut/FadeIn lower it for a preview and bring it back.
public class ThemeSong : MonoBehaviour
{
    const float FadeSpeed = 2f;

    static ThemeSong instance;

    AudioSource source;
    float volume = 1f;
    float fade = 1f;
    float fadeTarget = 1f;

    public static void LoadAndPlayThemeSong()
    {
        if (instance == null)
        {
            GameObject go = new GameObject(typeof(ThemeSong).Name);
            DontDestroyOnLoad(go);
            instance = go.AddComponent<ThemeSong>();
            instance.source = go.AddComponent<AudioSource>();
            instance.source.clip = Resources.Load<AudioClip>("ThemeSong");
            instance.source.Play();
        }
        // The stored BGM setting is a percentage, so 100 becomes 1.0 and 50 becomes 0.5; it is
        // reapplied even when the player already existed.
        SetVolumn(PlayerPrefSettings.WrapGetPositiveInt("BGMValue", 100) / 100f);
    }

    public static void StopAndUnloadThemeSong()
    {
        if (instance == null)
            return;
        instance.source.Stop();
        Resources.UnloadAsset(instance.source.clip);
        Destroy(instance.gameObject);
        instance = null;
    }

    public static void SetVolumn(float volume)
    {
        if (instance != null)
            instance.volume = volume;
    }

    public static void Mute()
    {
        if (instance != null)
            instance.source.mute = true;
    }

    public static void Unmute()
    {
        if (instance != null)
            instance.source.mute = false;
    }

    public static void FadeOut()
    {
        if (instance != null)
            instance.fadeTarget = 0f;
    }

    public static void FadeIn()
    {
        if (instance != null)
            instance.fadeTarget = 1f;
    }

    void Update()
    {
        // At 2 per second a full fade takes half a second; unscaled time keeps it moving when the
        // time scale is zero.
        fade = Mathf.MoveTowards(fade, fadeTarget, FadeSpeed * Time.unscaledDeltaTime);
        source.volume = volume * fade;
        if (!source.isPlaying)
            source.Play();
    }
}
