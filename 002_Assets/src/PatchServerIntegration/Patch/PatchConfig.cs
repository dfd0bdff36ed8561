/*
 * Patch server settings, fetched once from the engine's config store and kept in a static field
 * for later reads.
 */
using Meldania.Engine;
using UnityEngine;
using UnityEngine.Events;

[ConfigAttribute]
public class PatchServerConfig
{
    public string patchServerEndpoint;
    public bool enableFallbackServerUrl;

    private static PatchServerConfig _instance;
    public static PatchServerConfig Instance
    {
        get
        {
            // Only a null cached value triggers a lookup, so if Find returns null the lookup is
            // simply repeated on the next access.
            if (_instance == null)
                _instance = Meldania.Engine.Config.Find<PatchServerConfig>();
            return _instance;
        }
    }
}
