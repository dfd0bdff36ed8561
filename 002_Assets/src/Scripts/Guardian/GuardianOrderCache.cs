using System;
using System.Collections.Generic;
using System.Linq;

// The band of each theme, kept on the device: guardian instance ids by slot, "" for an empty slot.
public static class GuardianOrderCache {
	public const int BandSize = 3;

	static string Key(string themeProductId) {
		return "GuardianOrder_" + themeProductId;
	}

	// With validate, only the band's guardians come back: empty slots, and guardians gone or hosted by another theme,
	// are skipped (the play asks for the bundles of these).
	public static string[] Get(string themeProductId, bool validate) {
		var stored = PlayerPrefSettings.GetString(Key(themeProductId), null);
		if (string.IsNullOrEmpty(stored)) {
			return new string[0];
		}
		var ids = stored.Split(',');
		if (validate) {
			ids = ids.Where(id => GuardianInstance.Get(id).IsValid && GuardianInstance.Get(id).HostingThemeProductId == themeProductId).ToArray();
		}
		return ids;
	}

	public static void Set(string themeProductId, string[] guardianInstanceIds) {
		PlayerPrefSettings.SetString(Key(themeProductId), string.Join(",", guardianInstanceIds));
	}

	public static void Set(string themeProductId, int slotIndex, string guardianInstanceId) {
		var ids = Get(themeProductId, true);
		if (ids.Length <= slotIndex) {
			Array.Resize(ref ids, slotIndex + 1);
		}
		ids[slotIndex] = guardianInstanceId;
		Set(themeProductId, ids.Select(id => id ?? string.Empty).ToArray());
	}

	// Puts a new guardian of the theme in the first empty slot, if the band has one.
	public static void Append(string themeProductId, string guardianInstanceId) {
		var ids = Get(themeProductId, true);
		for (int i = 0; i < BandSize; i++) {
			if (i >= ids.Length || string.IsNullOrEmpty(ids[i])) {
				Set(themeProductId, i, guardianInstanceId);
				return;
			}
		}
	}

	// The strongest guardians of the theme: rarity, then level.
	public static string[] AutoSetupBand(string themeProductId) {
		return Theme.Get(themeProductId).GuardianInstances
			.OrderByDescending(g => g.Rarity)
			.ThenByDescending(g => g.Level)
			.Take(BandSize)
			.Select(g => g.Id)
			.ToArray();
	}
}
