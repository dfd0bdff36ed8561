/*
 * Drives the options screen. Awake copies stored settings and volumes into the toggles and sliders
 * and removes buttons that do not apply. Start then fills the language dropdown and the region
 * flag from the active region's metadata. Toggle, slider and button handlers write straight back
 * to the Options and PlayerPrefSettings stores and play a click sound; most buttons that leave the
 * screen do so through a screen fade whose callback loads the next scene. A language change
 * reloads this same scene so that every text is rebuilt for the new locale.
 */
using System;
using System.Collections.Generic;
using Meldania.Engine;
using UnityEngine;
using UnityEngine.UI;
using static Locale;
using UnityEngine.SceneManagement;

public class OptionsScreen : MonoBehaviour
{
    public Toggle checkBox_useDefaultTheme;
    public Toggle checkBox_lowGraphics;
    public Toggle checkBox_audioEffect;
    public Toggle checkBox_nonWifiAlert;
    public GameObject calibrateButton;
    public GameObject serialButton;
    public GameObject changeRegionButton;
    public GameObject backgroundPrefab;
    GameObject csvSelectorGO;

    public Text Options_text;
    public Text moreOptionNext;

    public Text currentLanguage;

    public GameObject UIOption;
    public GameObject UISelectLanguage;
    public GameObject languageChangePopup;

    public GameObject languageContentParent;
    public GameObject flagPrefab;

    public GameObject changeCountryMessage;

    public GameObject nonWifiAlert;

    private List<string> faliedFlagRegionList = new List<string>();
    private List<string> faliedFlagLanguageList = new List<string>();

    string[] flagTexture;

    public GameObject changeLanguageRoot;
    public Dropdown language_dropdown;

    public Image regionFlag;
    public Text regionName;

    public Canvas mainCanvas;

    const string FLAG_URL = "https://flags.example/";

    void Start()
    {
        nonWifiAlert.SetActive(true);

        string[] supportedLocales = AppRegionMeta.Active.supportedLocales;
        // A null locale list counts as zero, so the language switcher is hidden when the region
        // has zero or one locale.
        int numLocales = supportedLocales != null ? supportedLocales.Length : 0;

        if (numLocales <= 1)
        {
            changeLanguageRoot.SetActive(false);
        }

        // Looks up the display name under the key LocaleName_ plus the active code, for example
        // LocaleName_en.
        this.currentLanguage.text = AppRegionMeta.Active.GetAttribute("LocaleName_" + LocaleSetting.ActiveLanguage, LocaleSetting.ActiveLanguage);

        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
  
        for (int i = 0; i < LocaleSetting.SupportedLanguages.Count; i++)
        {
            // Declared inside the loop, so each LoadFlag callback captures its own title rather
            // than the last one.
            string title = AppRegionMeta.Active.GetAttribute("LocaleName_" + LocaleSetting.SupportedLanguages[i], LocaleSetting.SupportedLanguages[i]);

            FlagManager.LoadFlag(LocaleSetting.SupportedLanguages[i], FlagType.Languages, i, (string code, int index, Sprite sprite) =>
            {
                // Entries are added in callback order; a callback that runs after AddOptions below
                // adds to this list only after the dropdown has been filled.
                options.Add(new Dropdown.OptionData(title, sprite));

                // Only the active language's flag also becomes the caption image.
                if (code == LocaleSetting.ActiveLanguage)
                {
                    language_dropdown.captionImage.sprite = sprite;
                    language_dropdown.captionImage.enabled = true;
                }

            });
        }
        
        language_dropdown.AddOptions(options);
        // Relies on the entries having been added in SupportedLanguages order, so that this index
        // selects the active language.
        language_dropdown.value = LocaleSetting.SupportedLanguages.IndexOf(LocaleSetting.ActiveLanguage);



        regionName.text = AppRegionMeta.Active.name;

        FlagManager.LoadFlag(AppRegionMeta.Active.appRegionId, FlagType.Regions, 0, (string code, int index, Sprite sprite) =>
        {
            regionFlag.sprite = sprite;

        });
    }

    void Awake()
    {
        // Runs before Start, so the checkboxes show the stored values before the dropdown and
        // flags are built.
        checkBox_useDefaultTheme.isOn = Options.UseDefaultTheme;
        checkBox_lowGraphics.isOn = Options.LowGraphics;
        checkBox_audioEffect.isOn = Options.AudioEffect;
        checkBox_nonWifiAlert.isOn = Options.NonWifiAlert;

        // Region switching is removed when the config forces a region.
        if (!string.IsNullOrEmpty(ThapsterConfig.Instance.forceRegion))
            Destroy(changeRegionButton);

        if (!ClientSettings.IsSerialEnabled)
            Destroy(serialButton);

        ThemeSong.LoadAndPlayThemeSong();

        // Reads the stored volumes with 100 as the second argument; the sliders use the same
        // integer scale that OnBGMSliderValueChange divides by 100.
        int bgm = PlayerPrefSettings.WrapGetPositiveInt("BGMValue", 100);
        int sfx = PlayerPrefSettings.WrapGetPositiveInt("SFXValue", 100);

        BGMSlider.value = bgm;
        SFXSlider.value = sfx;
    }

    public void CheckEvent_useDefaultTheme(bool isChecked)
    {
        Options.UseDefaultTheme = isChecked;
    }

    public void CheckEvent_lowGraphics(bool isChecked)
    {
        Options.LowGraphics = isChecked;
        // Replaces the current background with a new instance of the prefab, which is created only
        // after Options.LowGraphics has been updated.
        Background background = GameObject.FindObjectOfType<Background>();
        if (background != null && backgroundPrefab != null)
        {
            string name = background.name;
            // DestroyImmediate removes the old background before the new one is made, so the two
            // never exist together, even for a frame.
            DestroyImmediate(background.gameObject);
            GameObject newObj = GameObject.Instantiate(backgroundPrefab) as GameObject;
            // Copies the old name so the clone does not keep Unity's (Clone) suffix.
            newObj.name = name;
        }
    }

    public void CheckEvent_audioEffect(bool isChecked)
    {
        Options.AudioEffect = isChecked;
    }

    public void CheckEvent_nonWifiAlert(bool isChecked)
    {
        Options.NonWifiAlert = isChecked;
    }

    public void Calibrate()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ScreenFader.FadeIn(2, ()=>
        {
            // Stores the current scene name before loading, so the calibrate screen can return to
            // it; the scene change waits for the fade callback.
            CalibrateScreen.overrideBackScreen = Application.loadedLevelName;
            SceneManager.LoadScene(typeof(CalibrateScreen).Name);
        });
        
    }

    public void Serial()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ScreenFader.FadeIn(2, () =>
        {
            // Same pattern as Calibrate, for the serial screen.
            SerialScreen.overrideBackScreen = Application.loadedLevelName;
            SceneManager.LoadScene(typeof(SerialScreen).Name);
        });
    }

    public void Tutorial()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ScreenFader.FadeIn(2, () =>
        {
            TutorialScreenLauncher.Load();

        });
    }

    public void ClearCache()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        MsgBox.YesNo(Strings.OptionsScreen_ClearCache, Strings.clearCachesMsg, () =>
        {
            // These steps run only if the user confirms. They set the skin count to -1, remove the
            // favourite, default-favourite and update keys, and then delete the cached asset
            // directory.
            PlayerPrefSettings.SetInt("Skin_Count", -1, true);
            PlayerPrefSettings.DeleteKeysWithPrefix("Skin_Fav_");
            PlayerPrefSettings.DeleteKeysWithPrefix("Skin_LoadDefaultFavorite");
            PlayerPrefSettings.DeleteKeysWithPrefix("Skin_Update_");

            FileIOHelper.DeleteDirectory(ClientSettings.CacheAssetsLocation);
        }, null, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
    }

    public void Reset()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        // Resets the checkboxes only, with the network alert on and the others off; the volume
        // sliders are left as they are.
        checkBox_useDefaultTheme.isOn = false;
        checkBox_lowGraphics.isOn = false;
        checkBox_audioEffect.isOn = false;
        checkBox_nonWifiAlert.isOn = true;
    }

    public void ChangeLanguage(int value)
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonTab);
        // The dropdown index is used as an index into SupportedLanguages, and picking the language
        // already active does nothing.
        string locale = LocaleSetting.SupportedLanguages[value];

        if(locale != LocaleSetting.ActiveLanguage)
        {
            LocaleSetting.SetLanguage(locale);
            // Reloading this scene rebuilds every label and the dropdown under the new language.
            SceneManager.LoadSceneAsync(typeof(OptionsScreen).Name);
        }

    }

    public void OnClickChangeCountry()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        // Confirming calls OnClickConfirmChangeCountry; cancelling only records an analytics
        // event.
        MsgBox.YesNo(Strings.optionScreen_changeCountry, Strings.optionScreen_restartApplication, OnClickConfirmChangeCountry, () => MeldaniaAnalyticsTagManager.TrackEventChangeRegionCancel(), false, UIMsgBox.defaultSpriteIcon, null, TextAlignment.Left, ThapsterAtlasId.Menu);
    }

    void CreateUIErrorMessage()
    {
        var blocker = GlobalManager.instance.CreateUIMessageBox();
        blocker.gameObject.SetActive(true);
        blocker.title.text = Strings.connectionFailed;
        blocker.message.text = Strings.serverUnreachable;
        
        blocker.iconTexture.enabled = false;
        var retryButtonGO = GameObject.Instantiate(blocker.buttonPrefab) as GameObject;
        retryButtonGO.GetComponent<MsgBoxItem>().label.text = Strings.retry;
        var buttonMsg = retryButtonGO.GetComponentInChildren<UIButtonMessage>();
        buttonMsg.target = this.gameObject;
        buttonMsg.functionName = "OnClickChangeLanguage";

        retryButtonGO.transform.SetParent(blocker.gameObject.transform, false);
    }

    public void OnClickConfirmChangeCountry()
    {
        // Deletes the saved region choice.
        AppRegionMeta.DeleteSavedSelectedAppRegionId();
    }


    public void Support()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);

        
        // Opens the region's SupportURL when it is set and otherwise falls back to the fan page,
        // recording the chosen target either way.
        string supportURL = AppRegionMeta.Active.GetAttribute("SupportURL", null);

        if (!string.IsNullOrEmpty(supportURL))
        {
            MeldaniaAnalyticsTagManager.TrackEventTopMenuSupport(supportURL);
            Application.OpenURL(supportURL);
        }
        else
        {
            MeldaniaAnalyticsTagManager.TrackEventTopMenuSupport(Social.FanpageOpenGraphId);
            ExternalApp.OpenFanpage(Social.FanpageOpenGraphId, () =>
            {
                // do nothing
            });
        }
    }

    public void OnClickBack()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
        
        // Waits for a fade of 3 before loading the song select scene asynchronously.
        ScreenFader.FadeIn(3, () =>
        {
            SceneManager.LoadSceneAsync("SongSelectScreen");
        });
    }

    public static string overrideBackScreen;

    public Slider BGMSlider;
    public Slider SFXSlider;

    public Text game_sound;

    public Text music;
    public Text sfx_on_miss;
    public Text low_spec_mode;
    public Text display_network_alert;
    public Text default_theme;
    public Text tutorial;
    public Text clear_cache;
    public Text restore_default;

    public Text BGMText;
    public Text SFXText;

    public void OnBGMSliderValueChange()
    {
        // Shows, saves and applies the music volume; for example, a slider value of 75 is saved as
        // 75 and passed on as 0.75.
        this.BGMText.text = this.BGMSlider.value.ToString();

        // The cast drops any fraction, so 42.7 is saved as 42.
        PlayerPrefSettings.SetInt("BGMValue", (int)this.BGMSlider.value, true);

        ThemeSong.SetVolumn((float)this.BGMSlider.value / 100.0f);
    }

    public void OnSFXSliderValueChange()
    {
        // Only shows and saves the effect volume; nothing here changes sounds that are already
        // playing.
        this.SFXText.text = this.SFXSlider.value.ToString();

        PlayerPrefSettings.SetInt("SFXValue", (int)this.SFXSlider.value, true);
    }

    public void PlayTabSFX()
    {
        // Plays the main button sound without doing anything else.
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
    }
}
