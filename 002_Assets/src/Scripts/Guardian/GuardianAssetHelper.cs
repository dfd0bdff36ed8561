using System;
using System.Collections.Generic;
using UnityEngine;

// The guardians' asset bundles ("guardian_<id>": model, icon, sound), downloaded once and kept until unloaded.
public static class GuardianAssetHelper {
	static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
	static readonly Dictionary<string, List<Action<AssetBundle>>> waiting = new Dictionary<string, List<Action<AssetBundle>>>();

	// Calls back with the bundle, or null when it cannot be had. The play's download asks by the band's instance ids:
	// their bundle is their guardian's.
	public static void GetGuardianAssetBundle(string guardianId, Action<AssetBundle> callback) {
		var instance = GuardianInstance.Get(guardianId);
		var name = "guardian_" + (instance.IsValid ? instance.GuardianId : guardianId);
		AssetBundle bundle;
		if (bundles.TryGetValue(name, out bundle)) {
			callback(bundle);
			return;
		}
		if (waiting.ContainsKey(name)) {
			waiting[name].Add(callback);
			return;
		}
		waiting[name] = new List<Action<AssetBundle>>() { callback };
		Download.S3Download_LevelBundle(name + GameModeKeys.PlatformSuffix, name + GameModeKeys.PlatformSuffix, null, ClientSettings.CacheAssetsLocation, null, (t) => {
			// A bundle without the guardian's model is not the guardian's bundle.
			bundle = t.HasError || t.www_downloadFile.assetBundle == null || !t.www_downloadFile.assetBundle.Contains(name) ? null : t.www_downloadFile.assetBundle;
			if (bundle != null) {
				bundles[name] = bundle;
			}
			var callbacks = waiting[name];
			waiting.Remove(name);
			t.Dispose();
			foreach (var c in callbacks) {
				c(bundle);
			}
		});
	}

	public static AssetBundle GetGuardianBundle(string name) {
		AssetBundle bundle;
		return bundles.TryGetValue(name, out bundle) ? bundle : null;
	}

	public static void UnloadAllGuardian() {
		foreach (var bundle in bundles.Values) {
			bundle.Unload(true);
		}
		bundles.Clear();
	}
}
