using UnityEngine;

public static class ResourceHelper {
    // Releases a loaded asset and clears the reference to it.
    public static void Unload<T>(ref T asset) where T : Object {
        if (asset != null)
            Resources.UnloadAsset(asset);
        asset = null;
    }
}
