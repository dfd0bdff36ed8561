/*
 * Reports whether a theme is favourited by looking for a player-pref key that starts with
 * "Skin_Fav_" plus the id.
 */
using UnityEngine;

public static class ShopNewUIHelper 
{
	public static bool IsThemeFavorite(string id)
	{
        var prefs = PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_" + id);
		if (prefs != null && prefs.Length > 0 && !string.IsNullOrEmpty(prefs[0]))
        {
            return true;
        }

		return false;
	}
}
