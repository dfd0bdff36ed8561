/*
 * Builds the patch asset bundle names from the PatchBundleName enum, so each string equals its
 * member's identifier. The names are exposed as a list that is built on first access, cached, and
 * kept in enum order.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThapsterPatchConfig
{

    #region Bundle
    public static string BUNDLE_TEXTURES = PatchBundleName.textures.ToString();
    public static string BUNDLE_LOCALE = PatchBundleName.locales.ToString();
    public static string BUNDLE_RESOURCES = PatchBundleName.resources.ToString();
    public static string BUNDLE_GAMEPLAY = PatchBundleName.gameplay.ToString();
    public static string BUNDLE_SLIMGAMEUI = PatchBundleName.slimgameui.ToString();

    static List<string> _bundleList;
    /// <summary>
    /// The same list instance is returned every time, so any change a caller makes is seen by later
    /// readers.
    /// </summary>
    public static List<string> BundleList
    {
        get
        {
            if(_bundleList == null)
            {
                _bundleList = new List<string>();
                _bundleList.Add(BUNDLE_TEXTURES);
                _bundleList.Add(BUNDLE_LOCALE);
                _bundleList.Add(BUNDLE_RESOURCES);
                _bundleList.Add(BUNDLE_GAMEPLAY);
                _bundleList.Add(BUNDLE_SLIMGAMEUI);
            }
            return _bundleList;
        }
        private set { _bundleList = value; }
    }
    #endregion

    public enum PatchBundleName
    {
        textures,
        locales,
        resources,
        gameplay,
        slimgameui
    }
}
