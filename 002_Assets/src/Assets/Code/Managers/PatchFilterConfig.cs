/*
 * Holds three filter strings read through the engine's config system and hands out one cached copy
 * of them.
 */
using System.Xml.Serialization;
using Meldania.Engine;

[Config]
public class PatchFilterConfig
{
    public string skinSpaceFilter;
    public string localeSpaceFilter;
    public string modelSpaceFilter;

    private static PatchFilterConfig _instance;

    public static PatchFilterConfig Instance
    {
        get
        {
            // Runs again on a later read if the lookup returned null.
            if (_instance == null)
            {
                _instance = Config.Find<PatchFilterConfig>();
            }

            return _instance;
        }
    }
}
