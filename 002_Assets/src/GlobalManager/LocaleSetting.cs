/*
 * Builds the set of languages the app can show and keeps the active one. Init takes the
 * LocaleStrings assets from GlobalManager, unless SetLocaleStrings supplied others first. It keeps
 * the assets whose codes the region's metadata lists, or every asset when no region meta is found,
 * and picks a default. It then calls SetLanguage with the stored preference, which falls back to a
 * supported code and publishes the matching strings to Locale.Strings. LanguageName separately
 * maps codes to display names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;

public static class LanguageName
{
    static string
        EN = "en", EN_Description = "English",
        TH = "th", TH_Description = "ไทย",
        zhTW = "zhtw", zhTW_Description = "繁體中文";

    /// <summary>
    /// Built on the first GetLC call and reused afterwards, keyed by language code with the native
    /// display name as value.
    /// </summary>
    static Dictionary<string, string> LC;

    public static Dictionary<string, string> GetLC()
    {
        if (LC == null)
        {
            LC = new Dictionary<string, string>();

            LC.Add(TH, TH_Description);
            LC.Add(EN, EN_Description);
            LC.Add(zhTW, zhTW_Description);
        }
        return LC;
    }
}

public static class LocaleSetting
{
    const string ActiveLanguageKey = "ActiveLanguage";
    const string SelectedLanguageKey = "SelectedLanguage";

    public static GameObject flagTexturePrefab;

    /// <summary>
    /// Loaded from GlobalManager only while null, so an array passed to SetLocaleStrings before
    /// Init is used instead.
    /// </summary>
    static LocaleStrings[] localeStrings;
    static Dictionary<string, LocaleStrings> _localeStringsLookup;
    static List<string> _supportedLanguages;

    static string ClientLanguage = "EN";

    public static void Init(string appRegionId, string languageId = null)
    {
        DefaultLanguage = null;
        _localeStringsLookup = new Dictionary<string, LocaleStrings>();
        _supportedLanguages = new List<string>();
        // The read-only collection wraps _supportedLanguages, so codes added below appear in
        // SupportedLanguages.
        SupportedLanguages = new ReadOnlyCollection<string>(_supportedLanguages);

        if (localeStrings == null)
        {
            localeStrings = GlobalManager.instance.supportedLocalString_prefabs;
        }

        DdbItem regionMeta = AppRegionMetaTable.Instance.GetAppRegionMeta(appRegionId);

        if (regionMeta != null)
        {
            string[] supportedLocales = regionMeta.GetAttributes("SupportedLocales");
            // An explicit languageId wins over the region's DefaultLocale; if both are empty, the
            // first non-empty supported locale becomes the default in the loop.
            DefaultLanguage = string.IsNullOrEmpty(languageId) ? regionMeta.GetAttribute("DefaultLocale") : languageId;
            bool foundSupported = false;

            foreach (string locale in supportedLocales)
            {
                if (string.IsNullOrEmpty(locale))
                    continue;

                if (string.IsNullOrEmpty(DefaultLanguage))
                {
                    DefaultLanguage = locale;
                }

                foreach (LocaleStrings strings in localeStrings)
                {
                    if (strings != null)
                    {
                        Debug.Log("lc1 " + strings.languageCode.ToLower());
                        // Codes match case-insensitively, but the key stored is the region's own
                        // spelling, so later lookups must use that casing: a region listing "EN"
                        // against an asset coded "en" registers "EN".
                        if (strings.languageCode.ToLower() == locale.ToLower() && !_supportedLanguages.Contains(locale))
                        {
                            foundSupported = true;
                            _supportedLanguages.Add(locale);
                            Debug.Log("lc2 " + locale);
                            _localeStringsLookup.Add(locale, strings);
                        }
                    }
                }
            }

            // If no listed locale has an asset, the first asset becomes the only supported
            // language and the default.
            if (!foundSupported)
            {
                LocaleStrings fallback = localeStrings[0];
                DefaultLanguage = fallback.languageCode;
                _supportedLanguages.Add(fallback.languageCode);
                _localeStringsLookup.Add(fallback.languageCode, fallback);
            }
        }
        else
        {
            // Without region meta every non-null asset with a code is registered once, in array
            // order; languageId is ignored and the first code becomes the default, since
            // DefaultLanguage was cleared above.
            for (int i = 0; i < localeStrings.Length; i++)
            {
                if (localeStrings[i] == null)
                    continue;

                string code = localeStrings[i].languageCode;

                if (string.IsNullOrEmpty(code))
                    continue;

                if (!_localeStringsLookup.ContainsKey(code))
                {
                    _localeStringsLookup.Add(code, localeStrings[i]);
                    _supportedLanguages.Add(code);

                    if (string.IsNullOrEmpty(DefaultLanguage))
                    {
                        DefaultLanguage = code;
                    }
                }
            }
        }

        SetLanguage(ActiveLanguage);
    }

    public static void ResetLocaleStrings()
    {
        SetLocaleStrings(GlobalManager.instance.supportedLocalString_prefabs);
    }

    public static void SetLocaleStrings(LocaleStrings[] locale)
    {
        localeStrings = locale;
    }

    public static string ActiveLanguage
    {
        get { return PlayerPrefSettings.WrapGetString(ActiveLanguageKey, DefaultLanguage); }
        private set { PlayerPrefSettings.WrapSetString(ActiveLanguageKey, value); }
    }

    public static string SelectedLanguage
    {
        get { return PlayerPrefSettings.WrapGetString(SelectedLanguageKey, DefaultLanguage); }
        private set { PlayerPrefSettings.WrapSetString(SelectedLanguageKey, value); }
    }

    /// <summary>
    /// After deletion ActiveLanguage reads as DefaultLanguage until SetLanguage stores a code
    /// again.
    /// </summary>
    public static void DeleteActiveLanguage()
    {
        PlayerPrefSettings.DeleteKey(ActiveLanguageKey, true);
    }

    public static string DefaultLanguage { get; private set; }

    /// <summary>
    /// Stores the requested code as SelectedLanguage even if unsupported, then the code actually
    /// used as ActiveLanguage. Example: supported {th, en}, default th, request fr gives th;
    /// supported {th}, default zhtw, request fr gives th; an empty list gives "EN", whose lookup is
    /// null, so Locale.GetString returns empty strings.
    /// </summary>
    public static void SetLanguage(string languageCode)
    {
        SelectedLanguage = languageCode;

        if (!SupportedLanguages.Contains(languageCode) && SupportedLanguages.Contains(DefaultLanguage))
        {
            languageCode = DefaultLanguage;
        }
        else if (!SupportedLanguages.Contains(languageCode) && !SupportedLanguages.Contains(DefaultLanguage))
        {
            languageCode = SupportedLanguages.Contains(ClientLanguage) || SupportedLanguages.Count == 0 ? ClientLanguage : SupportedLanguages[0];
        }

        ActiveLanguage = languageCode;
        Locale.Strings = GetLocaleStrings(languageCode);
    }

    public static ReadOnlyCollection<string> SupportedLanguages { get; private set; }

    /// <summary>
    /// Needs Init to have run, since the lookup is created there; an unregistered code gives null.
    /// </summary>
    public static LocaleStrings GetLocaleStrings(string languageCode)
    {
        if (_localeStringsLookup.ContainsKey(languageCode))
        {
            return _localeStringsLookup[languageCode];
        }
        return null;
    }
}
